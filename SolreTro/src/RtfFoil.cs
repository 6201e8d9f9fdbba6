/*
 * Loads a slide whose content is RTF text stored in a small XML container file, keeps it as a WPF
 * FlowDocument, and writes it back. Both constructors call initFoil, which reads the AspectRatio
 * and Data text nodes from the file at path and fills the document through FillFoilWithRtf;
 * refresh runs the same load again. CreateFoilFile writes a new container holding only the type
 * and the ratio, through makeFoilFile. Save rebuilds that container, adds the document's RTF from
 * GetDataString and its plain text, then writes it. Load and save errors go into Fehlertext
 * instead of being thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace SolreTro
{
    public class RtfFoil : ElementBasic
    {
        /// <summary>
        /// Replaced by a new document on every load in initFoil, so a document fetched earlier
        /// through FoilDocument is not the one shown after refresh.
        /// </summary>
        private FlowDocument foilDocument;
        /// <summary>
        /// Holds the RTF string last read from the Data node or last written by Save; empty until
        /// then.
        /// </summary>
        private string foilDocumentData = "";
        /// <summary>
        /// Stays Undefined when the file has no AspectRatio text.
        /// </summary>
        private Einstellungen.PictureFormat aspectRatio = Einstellungen.PictureFormat.Undefined;

        public FlowDocument FoilDocument { get => foilDocument; set => foilDocument = value; }
        public Einstellungen.PictureFormat AspectRatio { get => aspectRatio; }
        public string FoilDocumentData { get => foilDocumentData; }

        public RtfFoil(string path) : base(path, "MediaMatrix-Folie", 2)
        {
            initFoil();
        }

        public RtfFoil(string path, string bezeichnung, bool markiert) : base(path, bezeichnung, "MediaMatrix-Folie", markiert, 2)
        {
            initFoil();
        }

        /// <summary>
        /// Runs the same release as an explicit Dispose call.
        /// </summary>
        ~RtfFoil()
        {
            Dispose();
        }

        /// <summary>
        /// Builds a fresh white-on-black document and fills it from the container file.
        /// activeInnerContainer remembers which of the two wanted elements was opened last (0
        /// AspectRatio, 1 Data, -1 none), so only the text node that follows it is used. An
        /// unreadable file or a non-numeric ratio ends the read at that point, keeps whatever was
        /// read so far, and puts the message into Fehlertext.
        /// </summary>
        private void initFoil()
        {
            foilDocument = new FlowDocument();
            foilDocument.Background = Brushes.Black;
            foilDocument.Foreground = Brushes.White;

            try
            {
                using (XmlTextReader reader = new XmlTextReader(path))
                {
                    // With no resolver the reader fetches no external resources such as a DTD.
                    reader.XmlResolver = null;
                    int activeInnerContainer = -1;

                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (reader.Name == "AspectRatio") { activeInnerContainer = 0; }
                                if (reader.Name == "Data") { activeInnerContainer = 1; }
                                break;
                            case XmlNodeType.Text:
                                // Convert.ToInt32 throws on non-numeric text, and that exception
                                // lands in the catch below.
                                if (activeInnerContainer == 0) { aspectRatio = Einstellungen.GetPicFormat(Convert.ToInt32(reader.Value)); }
                                if (activeInnerContainer == 1)
                                {
                                    FillFoilWithRtf(foilDocument, reader.Value);
                                    foilDocumentData = reader.Value;
                                }
                                // Reset after each text node, so a marker applies only to the next
                                // text node read.
                                activeInnerContainer = -1;
                                break;
                            default:
                                break;
                        }
                    }
                    reader.Close();
                }
                // Cleared only when the whole file was read without an exception.
                Fehlertext = "";
            }
            catch (Exception ex)
            {
                Fehlertext = ex.Message;
            }
        }
        
        /// <summary>
        /// Builds the path from FoilsPath, a backslash, the name and .mmf; for example, the name
        /// Intro gives FoilsPath\Intro.mmf. It then writes a container without data there and
        /// returns that path.
        /// </summary>
        public static string CreateFoilFile(string name, Einstellungen.PictureFormat ratio)
        {
            string pfad = Einstellungen.FoilsPath + "\\" + name + ".mmf";

            makeFoilFile(pfad, ratio);

            return pfad;
        }

        /// <summary>
        /// Writes a skeleton with only the Type element and the ratio as its integer enum value.
        /// Save later loads this skeleton and adds the PlainText and Data nodes to it.
        /// </summary>
        private static void makeFoilFile(string pfad, Einstellungen.PictureFormat ratio)
        {
            using (XmlWriter writer = XmlWriter.Create(pfad))
            {
                writer.WriteStartElement("FoilContainer");
                writer.WriteElementString("Type", "RtfFoil");
                writer.WriteElementString("AspectRatio", ((int)ratio).ToString());
                writer.WriteEndElement();

                writer.Close();
            }
        }

        public static void FillFoilWithRtf(FlowDocument fd, string foilData)
        {
            // Blank data empties the document, so a freshly created foil shows empty even in a
            // reused document.
            if (foilData.Trim() == "")
            {
                fd.Blocks.Clear();
            }
            else
            {
                // The range covers the whole document, so loading replaces all of its content with
                // the RTF.
                TextRange range = new TextRange(fd.ContentStart, fd.ContentEnd);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter sw = new StreamWriter(ms))
                    {
                        sw.Write(foilData);
                        sw.Flush();
                        // Writing left the position at the end of the stream, so it is rewound
                        // before Load reads from it.
                        ms.Seek(0, SeekOrigin.Begin);
                        range.Load(ms, DataFormats.Rtf);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the whole document to RTF in memory and reads it back as a string. This is
        /// the inverse of FillFoilWithRtf and the form stored in the Data node.
        /// </summary>
        public static string GetDataString(FlowDocument fd)
        {
            TextRange range = new TextRange(fd.ContentStart, fd.ContentEnd);
            string data = "";
            using (MemoryStream ms = new MemoryStream())
            {
                range.Save(ms, DataFormats.Rtf);
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(ms))
                {
                    data = reader.ReadToEnd();
                }
            }
            return data;
        }

        /// <summary>
        /// Writes the container anew at path: first the skeleton from makeFoilFile, then the
        /// document's plain text (only when it is not blank) and its RTF, both set through
        /// XmlHelper.SetXmlNode.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                string docXml = "";
                // The backup name gets MM_OLD before the last dot; for example, foils\a.mmf
                // becomes foils\aMM_OLD.mmf. A path with no dot makes Insert throw, which leads to
                // the catch and the error text.
                string secureFileName = path.Insert(path.LastIndexOf('.'), "MM_OLD");
                string plainText = new TextRange(foilDocument.ContentStart, foilDocument.ContentEnd).Text;

                // The old file is moved aside first and deleted only after doc.Save succeeds, so a
                // failed save leaves the previous content in the backup file. A backup left by
                // such a save gives way to the current file.
                if (File.Exists(path))
                {//baue sichere Struktur auf
                    File.Delete(secureFileName);
                    File.Move(path, secureFileName);
                }

                makeFoilFile(path, aspectRatio);
                doc.Load(path);
                docXml = GetDataString(foilDocument);

                if (plainText.Trim() != "")
                {//speichere normalen Text
                    XmlHelper.SetXmlNode(doc, "PlainText", plainText);
                }
                XmlHelper.SetXmlNode(doc, "Data", docXml);
                foilDocumentData = docXml;

                doc.Save(path);

                if (File.Exists(secureFileName))//altes File löschen
                {
                    File.Delete(secureFileName);
                }

                // Reached only after a successful write.
                updateFileInfo();
                Fehlertext = "";
            }
            catch (Exception ex)
            {
                Fehlertext = "Fehler beim Speichern: " + ex.Message;
            }
        }

        /// <summary>
        /// Editor width for each aspect ratio; Undefined or any other value gives 0.
        /// </summary>
        public int GetRTBWidth()
        {
            switch (aspectRatio)
            {
                case Einstellungen.PictureFormat.Format4to3:
                    return 480;
                case Einstellungen.PictureFormat.Format16to9:
                    return 640;
                case Einstellungen.PictureFormat.Format16to10:
                    return 576;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The order 0, 1, 2 matches the cases of SetAspectRatio, so
        /// SetAspectRatio(GetCmbIndexOfRTBWidth()) gives back the same ratio. Undefined maps to -1,
        /// and -1 maps back to Undefined.
        /// </summary>
        public int GetCmbIndexOfRTBWidth()
        {
            switch (aspectRatio)
            {
                case Einstellungen.PictureFormat.Format4to3:
                    return 0;
                case Einstellungen.PictureFormat.Format16to9:
                    return 1;
                case Einstellungen.PictureFormat.Format16to10:
                    return 2;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Changes only the value in memory; the file gets it on the next Save.
        /// </summary>
        public void SetAspectRatio(int cmbIndex)
        {
            switch (cmbIndex)
            {
                case 0:
                    aspectRatio = Einstellungen.PictureFormat.Format4to3;
                    break;
                case 1:
                    aspectRatio = Einstellungen.PictureFormat.Format16to9;
                    break;
                case 2:
                    aspectRatio = Einstellungen.PictureFormat.Format16to10;
                    break;
                default:
                    aspectRatio = Einstellungen.PictureFormat.Undefined;
                    break;
            }
        }

        public override void DestroyContent()
        {            
        }

        /// <summary>
        /// Reloads from the file and replaces the document with a new one built from the file's
        /// current content.
        /// </summary>
        protected override async System.Threading.Tasks.Task refresh()
        {
            initFoil();
        }

        /// <summary>
        /// The isDisposed guard makes repeated calls, including the one from the finalizer, act
        /// only once. SuppressFinalize keeps the finalizer from running after an explicit call.
        /// </summary>
        public sealed override void Dispose()
        {
            if (!isDisposed)
            {
                foilDocument = null;
                foilDocumentData = "";
                clearFileInfo();
                System.GC.SuppressFinalize(this);
                isDisposed = true;
            }
        }

        public override async System.Threading.Tasks.Task LoadContentAsync(bool overwrite)
        {            
        }

        /// <summary>
        /// Copies the file through copyFileToFreezer and wraps the copy in a new foil, which loads
        /// it at once. Any failure gives null.
        /// </summary>
        public override async System.Threading.Tasks.Task<ElementBasic> SaveAsFreezer(int frzIndex)
        {
            try
            {
                // The copy keeps the original extension, e.g. "1405093.mmf".
                return new RtfFoil(await copyFileToFreezer(path, Finfo.Extension, frzIndex));
            }
            catch
            {
                return null;
            }
        }
    }
}
