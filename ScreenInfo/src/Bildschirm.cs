using System;
using System.Windows.Forms;

namespace ScreenInfo
{
    /// <summary>
    /// Immutable description of one screen: every field is set only in the constructor and exposed
    /// through read-only properties, so a changed layout needs a new instance.
    /// </summary>
    public class Bildschirm
    {
        private string bezeichnung;
        /**skalierteBreite: Teilt die Breite durch den Scaling-Faktor.
           Dies ist in Fällen nötig, wo Programme Punkte auf dem Schirm als Zah-
           len eintragen und dann WPF diese mit einem Scaling-Faktor multipliziert.*/
        private int skalierteBreite;
        /**skalierteHoehe: Teilt die Höhe durch den Scaling-Faktor.
        Dies ist in Fällen nötig, wo Programme Punkte auf dem Schirm als Zah-
        len eintragen und dann WPF diese mit einem Scaling-Faktor multipliziert.*/
        private int skalierteHoehe;
        private int breite;
        private int hoehe;
        /// <summary>
        /// Offsets are measured from the top and left edge of the combined desktop, not from the
        /// primary screen.
        /// </summary>
        private int obenOffset;
        private int linksOffset;
        private bool isPrimaer;

        /**Gibt die Bezeichnung des Bildschirms zurück*/
        public String Bezeichnung
        {
            get { return bezeichnung; }
        }
        /**Gibt die skalierte Breite zurück.
           Dies ist in Fällen nötig, wo Programme Punkte auf dem Schirm als Zah-
           len eintragen und dann WPF diese mit einem Scaling-Faktor multipliziert.*/
        public int SkalierteBreite
        {
            get { return skalierteBreite; }
        }
        /**Gibt die skalierte Höhe zurück.
           Dies ist in Fällen nötig, wo Programme Punkte auf dem Schirm als Zah-
           len eintragen und dann WPF diese mit einem Scaling-Faktor multipliziert.*/
        public int SkalierteHoehe
        {
            get { return skalierteHoehe; }
        }
        /**Gibt die Breite des Bildschirms zurück*/
        public int Breite    
        {
            get { return breite; }
        }
        /**Gibt die Höhe des Bildschirms zurück*/
        public int Hoehe    
        {
            get { return hoehe; }
        }
        /**Gibt zurück, ob der Bildschirm die Hauptanzeige ist*/
        public bool IsPrimaer
        {
            get { return isPrimaer; }
        }
        /**Gibt den Abstand des Bildschirms zur obere Ecke des Bildschrimverbundes
         * zurück*/
        public int ObenOffset
        {
            /**bindet die privaten Variablen an die öffentlichen*/
            get{return obenOffset;}
        }
        /**Gibt den Abstand des Bildschirms zum linken Rand des Bildschrimver-
         * bundes zurück*/
        public int LinksOffset
        {
            /**bindet die privaten Variablen an die öffentlichen*/
            get {return linksOffset;}
        }

        /// <summary>
        /// Scaled sizes come before the actual sizes in the parameter list, and all four are plain
        /// ints, so swapped arguments compile without error.
        /// </summary>
        public Bildschirm(String B_bezeichnung, int B_skalierteBreite,
            int B_skalierteHoehe, int B_breite, int B_hoehe, int oOffset, int lOffset,
            bool B_isPrimaer)
        {
            bezeichnung = B_bezeichnung;
            breite = B_breite;
            hoehe = B_hoehe;
            // The scaled values are taken from the caller as given and are not derived from breite
            // and hoehe in this class.
            skalierteBreite = B_skalierteBreite;    
            skalierteHoehe = B_skalierteHoehe;
            isPrimaer = B_isPrimaer;
            obenOffset = oOffset;
            linksOffset=lOffset;
        }

    }


}
