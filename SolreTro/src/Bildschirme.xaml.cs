using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace SolreTro
{
    /// <summary>
    /// Interaction logic for Bildschirme.xaml
    /// </summary>
    public partial class Bildschirme : Window
    {
        public delegate void placeRendererDel(bool forceFullscreen);
        static ObservableCollection<GMonitor> monitore = new ObservableCollection<GMonitor>();
        static int previewDecodeHeight = -1, imgDecodeHeight = -1;
        static GMonitor presentationMonitor, primaryMonitor;
        placeRendererDel placeRendererCallback;
        public Bildschirme(placeRendererDel callBack)
        {
            InitializeComponent();
            this.DataContext = Monitore;
            placeRendererCallback = callBack;
            initHinweisButton();
        }

        private void initHinweisButton()
        {
            if (presentationMonitor != null && presentationMonitor.HasScaling)
            {
                warningBtn.Visibility = Visibility.Visible;
            }else{
                warningBtn.Visibility = Visibility.Hidden;
            }
        }

        ///<summary>The default list of monitors and their properties</summary>
        public static ObservableCollection<GMonitor> Monitore
        {
            get { return monitore; }
        }

        ///<summary>Returns the image decoding height</summary>
        public static int ImgDecodeHeight
        {
            get { return imgDecodeHeight; }
        }

        ///<summary>The currently selected presentation monitor</summary>
        public static GMonitor PresentationMonitor
        {
            get { return presentationMonitor; }
        }

        ///<summary>The primary monitor</summary>
        public static GMonitor PrimaryMonitor
        {
            get { return primaryMonitor; }
        }

        ///<summary>Fills the monitor lists through the ScreenInfo library</summary>
        /// <param name="keepPMon">if true they will keep previously determinated presentation monitor</param>
        public static void GetScreens(bool keepPMon)
        {
            // The bound list is cleared and refilled in place, so open windows keep the same
            // collection instance.
            monitore.Clear();
            // The old presentation monitor is matched by IdText, the "Monitor n" name, so keeping
            // it depends on the screen order staying the same.
            string presMon = "";
            if (presentationMonitor != null)
            {
                presMon = presentationMonitor.IdText;
            }
            presentationMonitor = null;
            primaryMonitor = null;
            ScreenInfo.Screens myScreens = new ScreenInfo.Screens();

            for (int i = 0; i < myScreens.Bildschirme.Count; i++)
            {
                monitore.Add(new GMonitor(
                    myScreens.Bildschirme[i].Breite, myScreens.Bildschirme[i].Hoehe, //The real resolution
                    myScreens.Bildschirme[i].SkalierteBreite, myScreens.Bildschirme[i].SkalierteHoehe, //scaled resolution
                    myScreens.Bildschirme[i].ObenOffset, myScreens.Bildschirme[i].LinksOffset, //the offsets
                    myScreens.Bildschirme[i].IsPrimaer, "Monitor " + (i + 1), //"friendly" name
                    myScreens.Bildschirme[i].Bezeichnung) //OS name
                    );
                if (monitore[i].IsPrimary)
                {
                    primaryMonitor = monitore[i];
                    // The primary monitor's scaling comes from the WPF system size in
                    // device-independent units compared with its real resolution.
                    primaryMonitor.SetScaling(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
                }
                else if (!keepPMon)
                {
                    presentationMonitor = monitore[i];
                    imgDecodeHeight = Convert.ToInt32(presentationMonitor.MonitorHeight);
                }

                if (keepPMon && presMon == monitore[i].IdText)
                {
                    presentationMonitor = monitore[i];
                    imgDecodeHeight = Convert.ToInt32(presentationMonitor.MonitorHeight);
                }
            }
            // the Windows SysInfo method does not return the real resolution rather than a scaled one
            if (primaryMonitor.HasScaling)
            {
                for (int i = 0; i < monitore.Count; i++)
                {
                    if (!monitore[i].IsPrimary)
                    {
                        // Example: primary 3840 wide and this screen 1920 wide gives skalXY 2.
                        double skalXY = primaryMonitor.MonitorWidth / monitore[i].MonitorWidth;
                        monitore[i].SetScaling(
                            primaryMonitor.MonitorWidth * primaryMonitor.ScalingFactor / monitore[i].ScaledWidth / skalXY); //cross monitor scaling (different dpi support)
                        // Offsets are divided by the primary factor so all screens share one
                        // coordinate space; with factor 1.5, offset 3840 becomes 2560.
                        monitore[i].SetOffset(monitore[i].OffsetTop / primaryMonitor.ScalingFactor,
                            monitore[i].OffsetLeft / primaryMonitor.ScalingFactor);
                    }
                }
            }

            // Falls back to the primary when no other screen was chosen or the kept one is gone.
            if (presentationMonitor == null)
            {
                presentationMonitor = primaryMonitor;
                imgDecodeHeight = Convert.ToInt32(presentationMonitor.MonitorHeight);
            }
            // The flag on the previous monitor object is not cleared here, but that object was
            // dropped from the list.
            presentationMonitor.IsPresentationMon = true;
        }
        ///<summary>Returns the monitor at the given location</summary>
        ///<param name="pt">The cartesium position</param>
        public static GMonitor GetMonitor(Point pt)
        {
            // Rounding to two places stops values like 1472.0000000001 from falling past a screen
            // edge.
            pt.X = Math.Round(pt.X, 2); //System.Windows.Point can contain pure long double for example: 1472.0000000001172 etc.
            pt.Y = Math.Round(pt.Y, 2); // which leads to false monitor assoc
            // Assumes at least one monitor; a point on no screen returns the first one.
            GMonitor ret = monitore[0];
            for (int i = 0; i < monitore.Count; i++)
            {
                // Left and top edges are inclusive and right and bottom exclusive, so a point on a
                // shared edge belongs to one screen only.
                if (pt.X >= monitore[i].OffsetLeft && pt.X < (monitore[i].OffsetLeft + monitore[i].ScaledWidth)
                    && pt.Y >= monitore[i].OffsetTop && pt.Y < (monitore[i].OffsetTop + monitore[i].ScaledHeight))
                {
                    ret = monitore[i];
                    break;
                }
            }
            return ret;
        }

        void Schliessen_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void Aktualisieren_Click(object sender, RoutedEventArgs e)
        {
            GetScreens(true);
            // The renderer is placed again without forcing fullscreen, since the presentation
            // monitor may have moved.
            placeRendererCallback(false);
            initHinweisButton();
        }

        void AsPresMon_Click(object sender, RoutedEventArgs e)
        {
            GMonitor selected = monOverView.SelectedItem as GMonitor;
            if (selected == null)
            {
                return;
            }
            // The old flag must be cleared first so only one monitor is marked. As in GetScreens,
            // pages are then decoded at the new monitor's height.
            presentationMonitor.IsPresentationMon = false;
            presentationMonitor = selected;
            presentationMonitor.IsPresentationMon = true;
            imgDecodeHeight = Convert.ToInt32(presentationMonitor.MonitorHeight);
            placeRendererCallback(false);
            initHinweisButton();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }
    }
}
