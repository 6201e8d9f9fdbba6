/*
 * A user control for one song part, made of a type marker with a colour and a letter and an
 * editable text box. Setting Type updates the marker, and Bezeichnung gives a display name for
 * each type. Focus and drag highlighting both change the same border and text background, so
 * whichever of them ran last decides the look.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolreTro
{
    public partial class SongElement : UserControl
    {
        public enum SongElementType { Verse, Bridge, Prechorus, Chorus, Misc }
        private SongElementType type;

        /// <summary>
        /// The setter recolours bdType and sets the letter; Misc gets gray with no letter. It uses
        /// the named controls, so it works only after InitializeComponent, which is why both
        /// constructors call that first.
        /// </summary>
        public SongElementType Type
        {
            get { return type; }
            set
            {
                type = value;
                switch (type)
                {
                    case SongElementType.Verse:
                        bdType.Background = Brushes.Goldenrod;
                        tbType.Text = "V";
                        break;
                    case SongElementType.Bridge:
                        bdType.Background = Brushes.BurlyWood;
                        tbType.Text = "B";
                        break;
                    case SongElementType.Prechorus:
                        bdType.Background = Brushes.LightYellow;
                        tbType.Text = "P";
                        break;
                    case SongElementType.Chorus:
                        bdType.Background = Brushes.Gold;
                        tbType.Text = "C";
                        break;
                    case SongElementType.Misc:
                        bdType.Background = Brushes.Gray;
                        tbType.Text = "";
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Any value other than the four named types, Misc included, gives Miscellaneous.
        /// </summary>
        public string Bezeichnung
        {
            get
            {
                switch (type)
                {
                    case SongElementType.Verse:
                        return "Verse";
                    case SongElementType.Bridge:
                        return "Bridge";
                    case SongElementType.Prechorus:
                        return "Pre-Chorus";
                    case SongElementType.Chorus:
                        return "Chorus";
                    default:
                        return "Miscellaneous";
                }
            }
        }
        public string Text
        {
            get { return tbContent.Text; }
            set { tbContent.Text = value; }
        }

        /// <summary>
        /// A DarkGray border and background mark the drag target. DisableDragHighlight sets both
        /// back to Transparent, the same look as after losing focus.
        /// </summary>
        public void EnableDragHighlight()
        {
            OuterBorder.BorderBrush = Brushes.DarkGray;
            tbContent.Background = Brushes.DarkGray;
        }
        public void DisableDragHighlight()
        {
            OuterBorder.BorderBrush = Brushes.Transparent;
            tbContent.Background = Brushes.Transparent;
        }

        /// <summary>
        /// The parameterless form starts as Misc with empty text.
        /// </summary>
        public SongElement()
        {
            InitializeComponent();
            Type = SongElementType.Misc;
        }

        /// <summary>
        /// Text is set before Type, and both need the controls created by InitializeComponent.
        /// </summary>
        public SongElement(SongElementType type, string text = "")
        {
            InitializeComponent();
            Text = text;
            Type = type;
        }
        /// <summary>
        /// While focused, the part gets a white border on a black background, so the part being
        /// edited stands out.
        /// </summary>
        private void TbContent_GotFocus(object sender, RoutedEventArgs e)
        {
            OuterBorder.BorderBrush = Brushes.White;
            tbContent.Background = Brushes.Black;
        }
        private void TbContent_LostFocus(object sender, RoutedEventArgs e)
        {
            OuterBorder.BorderBrush = Brushes.Transparent;
            tbContent.Background = Brushes.Transparent;
        }
    }
}
