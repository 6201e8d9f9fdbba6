/*
 * Holds one monitor's physical size, its scaled size and the ratio between them, its desktop
 * offsets, a primary flag, a name and an id, and builds a German multi-line description from
 * these. The constructor stores the physical size before deriving the scaling, because both
 * SetScaling overloads compute from monitorWidth. Setting the presentation flag raises
 * PropertyChanged for Beschreibung so listeners re-read the description.
 */
using System;
using System.ComponentModel;

namespace SolreTro
{
    public class GMonitor : INotifyPropertyChanged
    {
        private double monitorWidth, monitorHeight;
        private double scaledWidth, scaledHeight;
        private double scalingFactor;
        private double offsetTop, offsetLeft;
        private bool isPrimary;
        private bool isPresentationMon;
        private string bezeichnung;
        private string idText;

        public event PropertyChangedEventHandler PropertyChanged;

        public double MonitorWidth 
        {
            get {return monitorWidth;} 
        }
        public double MonitorHeight 
        { 
            get {return monitorHeight;} 
        }
        public double ScaledWidth 
        {
            get { return scaledWidth; } 
        }
        public double ScaledHeight 
        { 
            get { return scaledHeight;} 
        }
        public double ScalingFactor
        {
            get {return scalingFactor;}
        }
        public Boolean HasScaling
        {
            // Rounding to two decimals treats near-1 ratios as unscaled, e.g. 1.004 rounds to 1.00
            // and gives false.
            get { return Math.Round(scalingFactor, 2) != 1; }
        }
        public bool IsPrimary 
        {
            get { return isPrimary; }
        }
        public string Bezeichnung
        {
            get { return bezeichnung; }
        }
        public string Beschreibung
        {
            get {
                // With 1920 wide, 1536 scaled wide and 1080 high, this yields "1920 x 1080", then
                // a "125% Skalierung" line; each further flag appends its own CRLF-separated line.
                string s = monitorWidth.ToString()+" x "+monitorHeight.ToString();
                if (HasScaling) 
                    s +="\r\n" + Math.Round( scalingFactor*100).ToString()+"% Skalierung";
                if (isPresentationMon)
                    s += "\r\nPräsentationsbildschirm";
                if (isPrimary)
                    s += "\r\nPrimär";
                return s;
            }
        }
        public bool IsPresentationMon
        {
            get { return isPresentationMon; }
            // The notification names Beschreibung rather than IsPresentationMon, since the
            // description text is what shows this flag.
            set { isPresentationMon = value; NotifyPropertyChanged("Beschreibung");}
        }
        public double OffsetTop
        {
            get { return offsetTop; }
        }
        public double OffsetLeft
        {
            get { return offsetLeft; }
        }
        public string IdText
        {
            get { return idText; }
        }
        public GMonitor(double MWidth, double MHeight, double SWidth, double SHeight, int fTopOffset, int fLeftOffset, bool IsPrimary, string Bezeichnung, string IdText)
        {
            monitorWidth = MWidth;
            monitorHeight = MHeight;
            scalingFactor = 1;
            // Must follow the monitorWidth assignment, as the ratio divides that width by SWidth.
            SetScaling(SWidth, SHeight);
            SetOffset(fTopOffset, fLeftOffset);
            isPrimary = IsPrimary;
            bezeichnung = Bezeichnung;
            isPresentationMon = false;
            idText = IdText;
        }
        public void  SetScaling(double scaledWidth, double scaledHeight)
        {   
            // Physical over scaled width, e.g. 1920 / 1536 = 1.25; a scaled width of 0 gives
            // infinity rather than an exception.
            scalingFactor = monitorWidth / scaledWidth;
            this.scaledWidth = scaledWidth; 
            this.scaledHeight = scaledHeight;
        }
        public void SetScaling(double scalingFactor)
        {
            this.scalingFactor = scalingFactor;
            // Inverse of the other overload: 1920 / 1.25 gives a scaled width of 1536.
            this.scaledWidth = monitorWidth / scalingFactor;
            this.scaledHeight = monitorHeight / scalingFactor;
        }

        public void SetOffset(double offsetTop, double offsetLeft)
        {
            this.offsetTop = offsetTop;
            this.offsetLeft = offsetLeft;
        }

        private void NotifyPropertyChanged(string info) 
        {
            // Skipping the call when no handler is attached avoids invoking a null delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }

}
