/*
 * Holds the program's settings in static fields, loads them from config.xml in the user's
 * application-data folder and writes them back there, and doubles as the WPF window that edits
 * them. LoadSettingsFromFile fills the fields and derives the values other code reads (decode
 * height, cross-fade KeyTime, export mode, background brush), so it has to run before those
 * getters or this window are used. When the window is built, it copies the static fields into its
 * controls. Window_Closing copies the controls back and calls Save. The logo, VLC-path and colour
 * handlers change the shared static state directly while the window is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Xml;
using System.Windows.Media.Animation;

namespace SolreTro
{
    /// <summary>
    /// Interaction logic for Einstellungen.xaml
    /// </summary>
    public partial class Einstellungen : Window
    {
        /// <summary>
        /// getExpMode maps the stored exportIndex to one of these values, and ExpMode returns the
        /// result.
        /// </summary>
        public enum ExportMode {Original, AblName, Numbered, NumberedAblName}
        /// <summary>
        /// GetPicFormat maps the stored formatIndex to one of these values; Undefined is returned
        /// for any index outside 0 to 2.
        /// </summary>
        public enum PictureFormat {Format4to3, Format16to9, Format16to10, Undefined }

        /// <summary>
        /// Sits under the user's Documents (Personal) folder. LoadSettingsFromFile creates it if it
        /// is missing, and FastSearchPath falls back to it.
        /// </summary>
        static readonly string foilsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MediaMatrix\\Folien";
        /// <summary>
        /// Unlike foilsPath and appDataPath, this folder and the clipboard folder are only exposed
        /// through properties here and are not created by this class.
        /// </summary>
        static readonly string snaphotsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MediaMatrix\\SnapShots";
        static readonly string clipboardPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MediaMatrix\\Clipboard";
        /// <summary>
        /// Parent folder of config.xml, the logo copies and the other per-user files below.
        /// LoadSettingsFromFile creates it before it reads or copies config.xml.
        /// </summary>
        static readonly string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SolreTro";
        static readonly string autoSavePath = appDataPath + @"\Autosave";
        static readonly string cachePath = appDataPath + @"\Cache";
        static readonly string freezerPath = appDataPath + @"\Freezer";
        static readonly string lastSessionAblPath = appDataPath + @"\lastSessionAbl.mma";
        static readonly string logFilePath = appDataPath + @"\lastCrash.txt";
        static readonly string closingInfoPath = appDataPath + @"\ClosingInfo.txt";
        /// <summary>
        /// Marker value for a path that has not been set. FastSearchPath and the logo code compare
        /// against it to tell "unset" from a real path.
        /// </summary>
        static readonly string xmlNoValue = "NoValue";

        //Automatisch generierte Werte
        static readonly string videoFormats = "*.mp4; *.wmv; *.avi; *.mov; *.m4v; *.mp4v; *.3g2; *.3gp2; *.3gp; *.3gpp; *.mpg; *.mpeg";
        static readonly string imageFormats = "*.BMP;*.JPG;*.JPEG;*.PNG";
        /// <summary>
        /// Each filter entry is a "description|pattern" pair joined by "|", as the file dialog
        /// expects. That gives seven entries: images, videos, XPS, PDF, MMF, PowerPoint, and all
        /// supported formats.
        /// </summary>
        static readonly string fileFilter = "Bild-Dateien (" + imageFormats + ")|" + imageFormats + "|" +
            "Video-Dateien (" + videoFormats + ")|" + videoFormats + "|" +
            "XPS-Dateien|*.XPS|PDF-Dateien|*.PDF|MediaMatrix-Folien|*.MMF|Powerpoint (ohne Animation)|*.PPT;*.PPTX|Alle unterstützten Formate|"
                + imageFormats + ";*.XPS;*.PDF;*.MMF;*.PPT;*.PPTX;" + videoFormats;
        /// <summary>
        /// The file dialog's FilterIndex counts from 1, so 7 selects the last entry of fileFilter,
        /// "Alle unterstützten Formate".
        /// </summary>
        static readonly int fileFilterIndex = 7;


        //Allgemein
        static int previewDecodeHIndex = 0;
        /// <summary>
        /// Derived from previewDecodeHIndex by getResolution: 240, 480 or 720, and -1 for any other
        /// index.
        /// </summary>
        static int previewDecodeHeight;
        /// <summary>
        /// The default 1 means 500 ms, but crossFadeTime stays at the KeyTime default until
        /// LoadSettingsFromFile or the CrossFadeIndex setter computes it.
        /// </summary>
        static int crossFadeIndex = 1;
        static KeyTime crossFadeTime;
        static bool closeSecureQuestion = false;
        static bool markerSecureQuestion = true;
        static bool startWithLastCompilation = false;
        /// <summary>
        /// Derived from exportIndex. It is recomputed only in LoadSettingsFromFile and the
        /// ExportIndex setter, never from exportIndex directly.
        /// </summary>
        static ExportMode expMode;
        static int exportIndex = 3;
        /// <summary>
        /// Brush built from the colour string rendererBG. It stays null until LoadSettingsFromFile
        /// or colorRect_MouseDown sets it, and only rendererBG is written to the file.
        /// </summary>
        static Brush rendererBackground;
        static string rendererBG = "Black";
        /// <summary>
        /// Index into cmbPicFormat. The default 1 gives Format16to9 through GetPicFormat.
        /// </summary>
        static int formatIndex = 1;
        static bool cr2Merging = false;
        static bool exportRelAbl = false;

        //Präsenter Modus
        static bool presenterMode = true;
        /// <summary>
        /// avInterval and the three av flags below are only held here, exposed through properties
        /// and persisted. This window does not bind any of them to a control.
        /// </summary>
        static int avInterval = 1;
        static bool avRepeat = true;
        static bool avRandom = false;
        static bool avOnlyMarked = false;

        static bool rndAllowBlurry = true;
        static string logoPath = xmlNoValue;
        /// <summary>
        /// Four slots that map in order to the frz1Path to frz4Path elements in config.xml. Save
        /// indexes 0 to 3, so any array assigned through FreezerPaths needs at least four entries.
        /// </summary>
        static string[] freezerPaths = {xmlNoValue, xmlNoValue, xmlNoValue, xmlNoValue};
        /// <summary>
        /// Loaded image for logoPath. It is set by InitLogo or the logo handler, and reset to null
        /// when the logo is deleted.
        /// </summary>
        static Bild logo = null;

        /// <summary>
        /// While true, Window_Closing cancels every close attempt. The logo handler sets it around
        /// its asynchronous copy and load.
        /// </summary>
        static bool dontClose = false;
        static bool useVLC = false;
        /// <summary>
        /// Placeholder text shown in lbVlcPfad until a folder is found or chosen. It is also saved
        /// as is, so CheckVlcPath fails for it.
        /// </summary>
        static string vlcPath = "Pfad unbekannt.";

        //AL Farbwechsel
        static bool xpsLastFoilBlack = false;
        static bool pdfLastFoilBlack = false;
        static bool pptLastFoilBlack = false;
        static bool pinFoilOverview = true;
        static bool globalPinFoilOverview = false;
        static bool foilDoubleClickEnabled = true;
        static string fastSearchPath = xmlNoValue;
        /// <summary>
        /// Length in milliseconds that getCFTime uses for crossFadeIndex 4.
        /// </summary>
        static int userDefinedFadeTime = 400;



        /// <summary>
        /// Copies the current static settings into the controls, so the window shows whatever
        /// LoadSettingsFromFile or an earlier close left there. Nothing is written back until
        /// Window_Closing runs.
        /// </summary>
        public Einstellungen()
        {
            InitializeComponent();
            RenderOptions.SetBitmapScalingMode(imgLogoPreview, BitmapScalingMode.HighQuality);


            cmbPreviewQuality.SelectedIndex = previewDecodeHIndex;
            cmbPicFormat.SelectedIndex = formatIndex;
            chkCloseSecureQuestion.IsChecked = closeSecureQuestion;
            chkMarkerSecureQuestion.IsChecked = markerSecureQuestion;
            colorRect.Background = rendererBackground;
            chkStartWithLastCompilation.IsChecked = startWithLastCompilation;
            chkPresenterMode.IsChecked = presenterMode;
            // The control asks the opposite question: checking "no blurry" means rndAllowBlurry is
            // false.
            chkNoBlurry.IsChecked = !rndAllowBlurry;

            chkXpsLastFoilBlack.IsChecked = xpsLastFoilBlack;
            chkPdfLastFoilBlack.IsChecked = pdfLastFoilBlack;
            chkPptLastFoilBlack.IsChecked = pptLastFoilBlack;

            chkPinFoilOverview.IsChecked = pinFoilOverview;
            chkGlobalPinFoilOverview.IsChecked = globalPinFoilOverview;
            chkFoilDoubleClick.IsChecked = foilDoubleClickEnabled;

            // Shows the already loaded logo. It is not loaded again here, so InitLogo must have
            // finished for a configured logo to appear.
            if (logo != null)
                imgLogoPreview.Source = logo.BmpImg;
            else
                imgLogoPreview.Source = null;

            // Index 0 is the built-in player and index 1 is VLC, the same order Window_Closing
            // reads back.
            if (useVLC)
                cmbVideoEngine.SelectedIndex = 1;
            else
                cmbVideoEngine.SelectedIndex = 0;

            lbVlcPfad.Text = vlcPath;
        }

        public static int PreviewDecodeHeight
        {
            get { return previewDecodeHeight; }
        }

        public static KeyTime CrossFadeTime
        {
            get { return crossFadeTime; }
        }

        public static int CrossFadeIndex
        {
            get { return crossFadeIndex; }
            // Recomputes crossFadeTime at once. For index 4 it uses the current
            // userDefinedFadeTime, so UserDefinedFadeTime has to be set before this setter for a
            // new value to take effect.
            set { crossFadeIndex = value; crossFadeTime = getCFTime(crossFadeIndex); }
        }

        public static bool CloseSecureQuestion
        {
            get{ return closeSecureQuestion; }
        }

        public static bool MarkerSecureQuestion
        {
            get { return markerSecureQuestion; }
        }

        public static int ExportIndex
        {
            get{ return exportIndex; }
            // Keeps expMode in step with the index. An index outside 0 to 3 is stored as given,
            // but yields ExportMode.AblName.
            set { exportIndex = value;  expMode = getExpMode(exportIndex); }

        }

        public static ExportMode ExpMode
        {
            get { return expMode; }
        }

        public static Brush RendererBackground
        {
            get { return rendererBackground; }
        }
        public static PictureFormat PicFormat
        {
            // Computed on every read from formatIndex, unlike the other derived values, which are
            // cached.
            get { return GetPicFormat(formatIndex); }
        }

        public static bool StartWithLastCompilation
        {
            get { return startWithLastCompilation; }
        }

        public static string FoilsPath
        {
            get { return foilsPath; }
        }
        public static string AutosavePath
        {
            get { return autoSavePath; }
        }

        public static string CachePath
        {
            get { return cachePath; }
        }

        public static string FreezerPath
        {
            get { return freezerPath; }
        }

        /// <summary>
        /// Get and set pass the array itself, so callers that change entries change the settings
        /// that Save writes.
        /// </summary>
        public static string[] FreezerPaths
        {
            get { return freezerPaths; }
            set { freezerPaths = value; }
        }

        public static string LastSessionAblPath
        {
            get { return lastSessionAblPath; }
        }

        public static string SnapshotsPath
        {
            get { return snaphotsPath; }
        }

        public static string ClipboardPath
        {
            get { return clipboardPath; }
        }

        public static string LogFilePath
        {
            get { return logFilePath; }
        }

        public static string ClosingInfoPath
        {
            get { return closingInfoPath; }
        }

        public static string FastSearchPath
        {
            // The xmlNoValue marker means no custom folder, and callers then get foilsPath
            // instead.
            get { if (fastSearchPath == xmlNoValue)
                    return foilsPath;
                else
                    return fastSearchPath; }
            set {
                // Blank or whitespace-only input resets to the marker, so the getter falls back to
                // foilsPath. For example, "  " stores xmlNoValue.
                if (value.Trim() == "")
                    fastSearchPath = xmlNoValue;
                else
                    fastSearchPath = value;
            }
        }




        public static string FileFilter
        {
            get { return fileFilter; }
        }

        public static int FileFilterIndex
        {
            get { return fileFilterIndex; }
        }




        public static bool Cr2Merging
        {
            get { return cr2Merging; }
            set { cr2Merging = value; }
        }

        public static bool ExportRelAbl
        {
            get { return exportRelAbl; }
            set { exportRelAbl = value; }
        }

        public static bool PresenterMode
        {
            get { return presenterMode; }
        }

        public static int AvInterval
        {
            get { return avInterval; }
            set { avInterval = value; }
        }

        public static bool AvRepeat
        {
            get { return avRepeat; }
            set { avRepeat = value; }
        }

        public static bool AvRandom
        {
            get { return avRandom; }
            set { avRandom = value; }
        }

        public static bool AvOnlyMarked
        {
            get { return avOnlyMarked; }
            set { avOnlyMarked = value; }
        }

        public static int UserDefinedFadeTime
        {
            get { return userDefinedFadeTime; }
            set { userDefinedFadeTime = value; }
        }

        public static bool RndAllowBlurry
        {
            get { return rndAllowBlurry; }
        }

        public static bool XpsLastFoilBlack
        {
            get { return xpsLastFoilBlack; }
        }

        public static bool PdfLastFoilBlack
        {
            get { return pdfLastFoilBlack; }
        }

        public static bool PptLastFoilBlack
        {
            get { return pptLastFoilBlack; }
        }

        public static string VideoFormats
        {
            get { return videoFormats; }
        }

        public static Bild Logo
        {
            get { return logo; }
        }

        public static bool UseVLC
        {
            get { return useVLC; }
        }

        /// <summary>
        /// A display name for the engine, derived from useVLC alone, with no check of the VLC path.
        /// </summary>
        public static string StandardVideoEngine
        {
            get { if (useVLC) return "VLC-Engine"; else return "WMP-Engine"; }
        }

        public static string VLCPath
        {
            get { return vlcPath; }
        }

        public static bool PinFoilOverview
        {
            get { return pinFoilOverview; }
        }

        public static bool GlobalPinFoilOverview
        {
            get { return globalPinFoilOverview; }
        }

        public static bool FoilDoubleClickEnabled
        {
            get { return foilDoubleClickEnabled; }
        }


        /// <summary>
        /// Maps the preview-quality combo index to a decode height in pixels. -1 marks an index
        /// outside 0 to 2.
        /// </summary>
        private static int getResolution(int Index)
        {
            switch (Index)
            {
                case 0:
                    return 240;
                case 1:
                    return 480;
                case 2:
                    return 720;
                default:
                    return -1;
            }
        }


        /// <summary>
        /// Maps the cross-fade combo index to a KeyTime: 0 gives 200 ms, 1 gives 500 ms, 2 gives 1
        /// s and 3 gives 2 s. Index 4 reads userDefinedFadeTime, and any other index falls back to
        /// 200 ms.
        /// </summary>
        private static KeyTime getCFTime(int Index)
        {
            switch (Index)
            {
                case 0:
                    return KeyTime.FromTimeSpan(new TimeSpan(0,0,0,0,200));
                case 1:
                    return KeyTime.FromTimeSpan(new TimeSpan(0,0,0,0,500));
                case 2:
                    return KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 1));
                case 3:
                    return KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 2));
                case 4:
                    // The value is read when this method runs. With userDefinedFadeTime at 400,
                    // the result is a 400 ms KeyTime.
                    return KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, userDefinedFadeTime));
                default:
                    return KeyTime.FromTimeSpan(new TimeSpan(0,0,0,0,200));
            }
        }

        /// <summary>
        /// An index outside 0 to 3, for example 7 from a hand-edited file, gives AblName rather
        /// than the default NumberedAblName.
        /// </summary>
        private static ExportMode getExpMode(int Index)
        {
            switch (Index)
            {
                case 0:
                    return ExportMode.Original;
                case 1:
                    return ExportMode.AblName;
                case 2:
                    return ExportMode.Numbered;
                case 3:
                    return ExportMode.NumberedAblName;
                default:
                    return ExportMode.AblName;
            }
        }

        /// <summary>
        /// Index order 0, 1, 2 matches the 4:3, 16:9 and 16:10 items in cmbPicFormat; anything else
        /// gives Undefined.
        /// </summary>
        public static PictureFormat GetPicFormat(int Index)
        {
            switch (Index)
            {
                case 0:
                    return PictureFormat.Format4to3;
                case 1:
                    return PictureFormat.Format16to9;
                case 2:
                    return PictureFormat.Format16to10;
                default:
                    return PictureFormat.Undefined;
            }
        }


        //Überprüfung von Settings:
        #region Überprüfung von Settings:

        /// <summary>
        /// Lädt beim Start das angegebene Logo.
        /// </summary>
        public static async Task InitLogo()
        {
            // logoPath only points to a real file after LoadSettingsFromFile or the logo handler
            // has set it, so call this after loading. A missing file leaves logo as it is.
            if (File.Exists(logoPath))
            {
                logo = new Bild(logoPath, true);
                await logo.LoadContentAsync(true);
            }
        }


        #endregion


        //Laden von Einstellungswerten:
        #region Laden von Einstellungswerten:


        /// <summary>
        /// Lädt alle Einstellungen aus der Datei in %appdata%.
        /// </summary>
        public static void LoadSettingsFromFile()
        {

            

            // Creates the folders this class relies on before it touches config.xml, because
            // File.Copy and the reader below need appDataPath to exist.
            if (!Directory.Exists(foilsPath))
            {
                Directory.CreateDirectory(foilsPath);
            }

            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }

            // On first run the defaultConfig.xml next to the executable is copied as the starting
            // configuration. If that file is missing, File.Copy throws and nothing is loaded.
            if (!File.Exists(appDataPath + "\\config.xml"))
            {
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "\\defaultConfig.xml", appDataPath + "\\config.xml");

            }

            // Reads config.xml as a forward-only stream. Each element's text is routed by element
            // name, so the order of elements in the file does not matter.
            using (XmlTextReader reader = new XmlTextReader(appDataPath + "\\config.xml"))
            {



                // activeSetting records which known element is open, so the following Text node is
                // routed to the right field. It is reset on every EndElement, so text outside a
                // known element is ignored.
                int activeSetting = -1;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Unknown element names leave activeSetting unchanged; their text is
                            // then dropped only if an EndElement came before, which keeps nested
                            // or unknown tags from overwriting settings.
                            if (reader.Name == "VImg-ID")
                                activeSetting = 0;
                            if (reader.Name == "ADuration-ID")
                                activeSetting = 1;
                            if (reader.Name == "warningAtClosing")
                                activeSetting = 2;
                            if (reader.Name == "warningAtMarker")
                                activeSetting = 3;
                            if (reader.Name == "exportMode")
                                activeSetting = 4;
                            if (reader.Name == "rendererBG")
                                activeSetting = 5;
                            if (reader.Name == "picFormat")
                                activeSetting = 6;
                            if (reader.Name == "startWithLastCompilation")
                                activeSetting = 7;
                            if (reader.Name == "cr2Merging")
                                activeSetting = 8;
                            if (reader.Name == "presenterMode")
                                activeSetting = 9;
                            if (reader.Name == "avInterval")
                                activeSetting = 10;
                            if (reader.Name == "avRepeat")
                                activeSetting = 11;
                            if (reader.Name == "avRandom")
                                activeSetting = 12;
                            if (reader.Name == "avOnlyMarked")
                                activeSetting = 13;
                            if (reader.Name == "rndAllowBlurry")
                                activeSetting = 14;
                            if (reader.Name == "logoPath")
                                activeSetting = 15;
                            if (reader.Name == "frz1Path")
                                activeSetting = 16;
                            if (reader.Name == "frz2Path")
                                activeSetting = 17;
                            if (reader.Name == "frz3Path")
                                activeSetting = 18;
                            if (reader.Name == "frz4Path")
                                activeSetting = 19;
                            if (reader.Name == "useVlc")
                                activeSetting = 20;
                            if (reader.Name == "vlcPath")
                                activeSetting = 21;
                            if (reader.Name == "xpsLastFoilBlack")
                                activeSetting = 22;
                            if (reader.Name == "pdfLastFoilBlack")
                                activeSetting = 23;
                            if (reader.Name == "pptLastFoilBlack")
                                activeSetting = 24;
                            if (reader.Name == "exportRelAbl")
                                activeSetting = 25;
                            if (reader.Name == "pinFoilOverview")
                                activeSetting = 26;
                            if (reader.Name == "globalPinFoilOverview")
                                activeSetting = 27;
                            if (reader.Name == "foilDoubleClickEnabled")
                                activeSetting = 28;
                            if (reader.Name == "fastSearchPath")
                                activeSetting = 29;
                            if (reader.Name == "userDefinedFadeTime")
                                activeSetting = 30;
                            break;
                        // Numbers go through Convert.ToInt32 and flags through Convert.ToBoolean,
                        // which accepts "True"/"False" in any case. A value that cannot be parsed
                        // throws out of this method, and fields assigned before it keep their new
                        // values.
                        case XmlNodeType.Text:
                            if (activeSetting == 0)
                                previewDecodeHIndex = Convert.ToInt32(reader.Value);
                            if (activeSetting == 1)
                                crossFadeIndex = Convert.ToInt32(reader.Value);
                            if (activeSetting == 2)
                                closeSecureQuestion = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 3)
                                markerSecureQuestion = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 4)
                                exportIndex = Convert.ToInt32(reader.Value);
                            if (activeSetting == 5)
                                rendererBG = reader.Value;
                            if (activeSetting == 6)
                                formatIndex = Convert.ToInt32(reader.Value);
                            if (activeSetting == 7)
                                startWithLastCompilation = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 8)
                                cr2Merging = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 9)
                                presenterMode = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 10)
                                avInterval = Convert.ToInt32(reader.Value);
                            if (activeSetting == 11)
                                avRepeat = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 12)
                                avRandom = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 13)
                                avOnlyMarked = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 14)
                                rndAllowBlurry = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 15)
                                logoPath = reader.Value;
                            if (activeSetting == 16)
                                freezerPaths[0] = reader.Value;
                            if (activeSetting == 17)
                                freezerPaths[1] = reader.Value;
                            if (activeSetting == 18)
                                freezerPaths[2] = reader.Value;
                            if (activeSetting == 19)
                                freezerPaths[3] = reader.Value;
                            if (activeSetting == 20)
                                useVLC = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 21)
                                vlcPath = reader.Value;
                            if (activeSetting == 22)
                                xpsLastFoilBlack = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 23)
                                pdfLastFoilBlack = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 24)
                                pptLastFoilBlack = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 25)
                                exportRelAbl = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 26)
                                pinFoilOverview = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 27)
                                globalPinFoilOverview = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 28)
                                foilDoubleClickEnabled = Convert.ToBoolean(reader.Value);
                            if (activeSetting == 29)
                                fastSearchPath = reader.Value;
                            if (activeSetting == 30)
                                userDefinedFadeTime = Convert.ToInt32(reader.Value);
                            break;
                        case XmlNodeType.EndElement:
                            activeSetting = -1;
                            break;
                    }
                }
                reader.Close();

                // The derived values are computed once, after all indexes are read. Their helpers'
                // fallbacks cover out-of-range indexes, for example crossFadeIndex 9 gives 200 ms.
                previewDecodeHeight = getResolution(previewDecodeHIndex);
                crossFadeTime = getCFTime(crossFadeIndex);
                expMode = getExpMode(exportIndex);
                rendererBackground = ColorPicker.StringToBrush(rendererBG);
            }
        }

        #endregion

        //Events:
        #region Events:
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // While the logo copy runs, the close is refused and nothing is saved. The user has to
            // close again afterwards.
            if (dontClose)
                e.Cancel = true;
            else
            {
                // Copies each control back into its static field and refreshes the derived values
                // that depend on it, before Save writes them out.
                previewDecodeHIndex = cmbPreviewQuality.SelectedIndex;
                previewDecodeHeight = getResolution(previewDecodeHIndex);
                crossFadeTime = getCFTime(crossFadeIndex);
                closeSecureQuestion = Convert.ToBoolean(chkCloseSecureQuestion.IsChecked);
                markerSecureQuestion = Convert.ToBoolean(chkMarkerSecureQuestion.IsChecked);
                formatIndex = cmbPicFormat.SelectedIndex;
                startWithLastCompilation = Convert.ToBoolean(chkStartWithLastCompilation.IsChecked);
                presenterMode = Convert.ToBoolean(chkPresenterMode.IsChecked);
                // IsChecked is a nullable bool, and Convert.ToBoolean turns null into false. For
                // example, an indeterminate box gives !null, which is null, so rndAllowBlurry
                // becomes false.
                rndAllowBlurry = Convert.ToBoolean(!chkNoBlurry.IsChecked);

                xpsLastFoilBlack = Convert.ToBoolean(chkXpsLastFoilBlack.IsChecked);
                pdfLastFoilBlack = Convert.ToBoolean(chkPdfLastFoilBlack.IsChecked);
                pptLastFoilBlack = Convert.ToBoolean(chkPptLastFoilBlack.IsChecked);

                pinFoilOverview = Convert.ToBoolean(chkPinFoilOverview.IsChecked);
                globalPinFoilOverview = Convert.ToBoolean(chkGlobalPinFoilOverview.IsChecked);
                foilDoubleClickEnabled = Convert.ToBoolean(chkFoilDoubleClick.IsChecked);
                // Index 1 of cmbVideoEngine means VLC, index 0 the built-in player; this order must
                // match the XAML items.
                useVLC = cmbVideoEngine.SelectedIndex == 1;

                // With true, an unusable VLC path only triggers a warning. useVLC stays on and is
                // saved that way.
                if (useVLC)
                    CheckWMPFallback(true);

                // Every close that is not cancelled persists all settings, including the ones the
                // handlers changed while the window was open.
                Save();
            }

        }

        /// <summary>
        /// Speichert alle Einstellungen.
        /// </summary>
        public static void Save()
        {
            // Loads the existing config.xml and overwrites the known elements in place, then
            // writes the whole document back. The file must already exist, which
            // LoadSettingsFromFile ensures.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(appDataPath + "\\config.xml");

            // Element names here must match the names LoadSettingsFromFile checks, or a value is
            // written but never read back. Booleans are written with ToString as "True"/"False",
            // which Convert.ToBoolean reads back.
            XmlHelper.SetXmlNode(xmldoc, "VImg-ID", previewDecodeHIndex.ToString());
            XmlHelper.SetXmlNode(xmldoc, "ADuration-ID", crossFadeIndex.ToString());
            XmlHelper.SetXmlNode(xmldoc, "warningAtClosing", closeSecureQuestion.ToString());
            XmlHelper.SetXmlNode(xmldoc, "warningAtMarker", markerSecureQuestion.ToString());
            XmlHelper.SetXmlNode(xmldoc, "exportMode", exportIndex.ToString());
            XmlHelper.SetXmlNode(xmldoc, "rendererBG", rendererBG);
            XmlHelper.SetXmlNode(xmldoc, "picFormat", formatIndex.ToString());
            XmlHelper.SetXmlNode(xmldoc, "startWithLastCompilation", startWithLastCompilation.ToString());
            XmlHelper.SetXmlNode(xmldoc, "cr2Merging", cr2Merging.ToString());
            XmlHelper.SetXmlNode(xmldoc, "presenterMode", presenterMode.ToString());
            XmlHelper.SetXmlNode(xmldoc, "avInterval", avInterval.ToString());
            XmlHelper.SetXmlNode(xmldoc, "avRepeat", avRepeat.ToString());
            XmlHelper.SetXmlNode(xmldoc, "avRandom", avRandom.ToString());
            XmlHelper.SetXmlNode(xmldoc, "avOnlyMarked", avOnlyMarked.ToString());
            XmlHelper.SetXmlNode(xmldoc, "rndAllowBlurry", rndAllowBlurry.ToString());
            XmlHelper.SetXmlNode(xmldoc, "logoPath", logoPath);
            XmlHelper.SetXmlNode(xmldoc, "frz1Path", freezerPaths[0]);
            XmlHelper.SetXmlNode(xmldoc, "frz2Path", freezerPaths[1]);
            XmlHelper.SetXmlNode(xmldoc, "frz3Path", freezerPaths[2]);
            XmlHelper.SetXmlNode(xmldoc, "frz4Path", freezerPaths[3]);
            XmlHelper.SetXmlNode(xmldoc, "useVlc", useVLC.ToString());
            XmlHelper.SetXmlNode(xmldoc, "vlcPath", vlcPath);
            XmlHelper.SetXmlNode(xmldoc, "xpsLastFoilBlack", xpsLastFoilBlack.ToString());
            XmlHelper.SetXmlNode(xmldoc, "pdfLastFoilBlack", pdfLastFoilBlack.ToString());
            XmlHelper.SetXmlNode(xmldoc, "pptLastFoilBlack", pptLastFoilBlack.ToString());
            XmlHelper.SetXmlNode(xmldoc, "exportRelAbl", exportRelAbl.ToString());
            XmlHelper.SetXmlNode(xmldoc, "pinFoilOverview", pinFoilOverview.ToString());
            XmlHelper.SetXmlNode(xmldoc, "globalPinFoilOverview", globalPinFoilOverview.ToString());
            XmlHelper.SetXmlNode(xmldoc, "foilDoubleClickEnabled", foilDoubleClickEnabled.ToString());
            XmlHelper.SetXmlNode(xmldoc, "fastSearchPath", fastSearchPath);
            XmlHelper.SetXmlNode(xmldoc, "userDefinedFadeTime", userDefinedFadeTime.ToString());

            // Writes to the same path it loaded from, replacing the file.
            xmldoc.Save(appDataPath + "\\config.xml");
        }

        #endregion


















        private void colorRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the picker modally with the current colour string as its starting value.
            ColorPicker cp = new ColorPicker(rendererBG);
            cp.Owner = this;
            cp.ShowDialog();
            // Only a non-empty result replaces the colour. The string is kept for saving, and the
            // brush is rebuilt for display and for RendererBackground.
            if (cp.ColorString != "")
            {
                rendererBG = cp.ColorString;
                rendererBackground = ColorPicker.StringToBrush(rendererBG);
                colorRect.Background = rendererBackground;
            }
        }

        private async void bdLogoProview_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button opens the file dialog, and the dialog offers only the image
            // formats.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Microsoft.Win32.OpenFileDialog browse = new Microsoft.Win32.OpenFileDialog();
                browse.Filter = "Bild-Dateien(" + imageFormats + ") | " + imageFormats;
                browse.CheckFileExists = true;
                browse.CheckPathExists = true;

                if (browse.ShowDialog() == true)
                {
                    // Set before the copy so that the window cannot close during the awaits below.
                    dontClose = true;

                    // The copy lands in appDataPath as "logo" plus the current hours, minutes and
                    // seconds as six digits, plus the source extension. Picking a logo again keeps
                    // it apart from the previous file unless both picks fall in the same second.
                    string newLogoPath = appDataPath + "\\logo" + DateTime.Now.ToString("HHmmss") + Path.GetExtension(browse.FileName);

                    try
                    {
                        // The source is only read, so a read-only file can be chosen too.
                        using (var sourceStream = File.OpenRead(browse.FileName))
                        using (var destinationStream = File.Create(newLogoPath))
                            await sourceStream.CopyToAsync(destinationStream);

                        // The old logo is deleted only once the new one has been copied.
                        if (logoPath != newLogoPath && File.Exists(logoPath))
                            File.Delete(logoPath);
                        // logoPath is only updated after the copy succeeded and the old file was
                        // removed. When both picks fall in the same second, the inequality check
                        // above keeps the freshly written file from being deleted.
                        logoPath = newLogoPath;

                        logo = new Bild(logoPath, true);
                        await logo.LoadContentAsync(true);
                        imgLogoPreview.Source = logo.BmpImg;
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Das Logo konnte nicht übernommen werden: " + ex.Message, "Fehler", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                    // Runs after both success and a caught failure, so a failed copy does not
                    // leave the window impossible to close.
                    dontClose = false;
                }
            }
        }

        /// <summary>
        /// Deletes the copied logo file at once. The cleared path reaches config.xml only on the
        /// next Save.
        /// </summary>
        private void MenuItemDel_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(logoPath))
                File.Delete(logoPath);

            // Resetting to the marker makes InitLogo find no file at the next start, once this has
            // been saved.
            logoPath = xmlNoValue;
            logo = null;
            imgLogoPreview.Source = null;
        }

        private void btnSelectVlc_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user pick the VLC folder by hand, starting in Program Files. The choice is
            // kept only if CheckVlcPath accepts it.
            var fbd = new FormsFeatures.OpenFolderDialog();

            if (fbd.ShowDialog("Wählen Sie den Ordner vom VLC (64 Bit) aus. Der Ordner muss u.a. die Datei libvlc.dll enthalten.", false, System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)))
            {
                if (CheckVlcPath(fbd.SelectedPath))
                {
                    vlcPath = fbd.SelectedPath;
                    lbVlcPfad.Text = vlcPath;
                }
                else
                    System.Windows.MessageBox.Show("Der VLC (64 Bit) konnte in dem Ordner nicht gefunden werden.", "Fehler", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        private void btnSearchVlc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Registry.GetValue returns null when the key is missing, and ToString then
                // throws. A missing value gives the "" default, which fails CheckVlcPath. All
                // three failures end in the same message in the catch.
                string path = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\VideoLAN\VLC", "InstallDir", "").ToString();
                if (CheckVlcPath(path))
                {
                    vlcPath = path;
                    lbVlcPfad.Text = vlcPath;
                }
                else
                    throw new DirectoryNotFoundException();
            }
            catch
            {
                System.Windows.MessageBox.Show("Die VLC-Installation (64 Bit) konnte nicht gefunden werden. Wählen Sie den Pfad manuell aus.", "Fehler", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// A folder is accepted only if it exists and contains both libvlc.dll and vlc.exe. Whether
        /// the files are 64-bit is not checked here.
        /// </summary>
        public static bool CheckVlcPath(string vlcPfad)
        {
            return (Directory.Exists(vlcPfad) && File.Exists(vlcPfad + @"\libvlc.dll") && File.Exists(vlcPfad + @"\vlc.exe"));
        }

        /// <summary>
        /// With onlyWarning true it just warns. With false it switches useVLC off for the running
        /// session, which is written to the file only if Save runs later.
        /// </summary>
        public static void CheckWMPFallback(bool onlyWarning)
        {
            if (useVLC)
            {
                // A path is unusable if the files are missing or if vlc.exe is a 32-bit PE32
                // image.
                if (!CheckVlcPath(vlcPath) || IsExec32Bit(vlcPath + @"\vlc.exe"))
                {
                    if (onlyWarning)
                        System.Windows.MessageBox.Show("VLC (64 Bit) konnte im eingestellten Pfad nicht gefunden werden. Sollte es sich tatsächlich um den falschen Pfad handeln, kommt es bei der nächsten Videowiedergabe zum Programmabsturz.", "Hinweis", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    else
                    {
                        // Only the in-memory flag changes, so the engine setting in config.xml
                        // stays as it was until the next Save.
                        useVLC = false;
                        System.Windows.MessageBox.Show("VLC (64 Bit) konnte im eingestellten Pfad nicht gefunden werden. Die Video-Engine wird daher auf Windows Media Player zurückgestellt.", "Hinweis", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the PE header of a file and reports true only when the optional-header magic is
        /// 0x10B. Any read error, a non-PE file or a PE32+ image gives false.
        /// </summary>
        public static bool IsExec32Bit(string pFilePath)
        {
            UInt16 mResult = 0;

            try
            {
                using (FileStream mFileStream = new FileStream(pFilePath, FileMode.Open, FileAccess.Read))
                using (BinaryReader mBinaryReader = new BinaryReader(mFileStream))
                {
                    if (mBinaryReader.ReadUInt16() == 23117) //check the MZ signature
                    {
                        // After the two signature bytes the stream is at offset 2. Seeking 0x3A
                        // further lands at 0x3C, where the four-byte offset of the NT header is
                        // stored.
                        mFileStream.Seek(0x3A, SeekOrigin.Current); //seek to e_lfanew.
                        mFileStream.Seek(mBinaryReader.ReadUInt32(), SeekOrigin.Begin); //seek to the start of the NT header.

                        if (mBinaryReader.ReadUInt32() == 17744) //check the PE\0\0 signature.
                        {
                            // The PE signature is followed by a 20-byte file header, so the next
                            // two bytes are the optional-header magic.
                            mFileStream.Seek(20, SeekOrigin.Current); //seek past the file header,
                            mResult = mBinaryReader.ReadUInt16(); //read the magic number of the optional header.
                        }
                    }
                }
            }
            catch (Exception) { }


            //0x10B: PE32 (32 Bit)
            if (mResult == 0x10B)
            {
                return true;
            }

            // false therefore means "not known to be 32-bit", which includes files that could not
            // be opened.
            return false;
        }

        private void cmbVideoEngine_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            // Only recolours the VLC controls, grey for the built-in player and white for VLC. The
            // engine choice itself is taken from the combo in Window_Closing.
            switch (cmbVideoEngine.SelectedIndex)
            {
                case 0:
                    btnSearchVlc.Foreground = System.Windows.Media.Brushes.Gray;
                    btnSelectVlc.Foreground = System.Windows.Media.Brushes.Gray;
                    lbVlcPfad.Foreground = System.Windows.Media.Brushes.Gray;
                    break;

                case 1:
                    btnSearchVlc.Foreground = System.Windows.Media.Brushes.White;
                    btnSelectVlc.Foreground = System.Windows.Media.Brushes.White;
                    lbVlcPfad.Foreground = System.Windows.Media.Brushes.White;
                    break;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through the normal Close, so Window_Closing still saves every change.
            // While dontClose is set, the close is refused.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        private void ChkPinFoilOverview_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The global option can be edited only while the per-overview option is checked. A
            // null IsChecked counts as unchecked.
            chkGlobalPinFoilOverview.IsEnabled = (chkPinFoilOverview.IsChecked == true);
        }
    }
}
