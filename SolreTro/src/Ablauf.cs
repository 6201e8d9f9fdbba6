using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SolreTro
{
    /// <summary>
    /// Reads and writes compilation files (*.mma): XML with the root &lt;Ablauf&gt; and one
    /// &lt;Element&gt; per element, holding Bezeichnung, Markiert, VirtualRotation and Pfad.
    /// </summary>
    public static class Ablauf
    {
        /// <summary>
        /// A relative Pfad is resolved against the folder of the file. Items whose file is missing
        /// set ablImportItem.FileNotExistDetected.
        /// </summary>
        public static List<ablImportItem> Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));

            var items = new List<ablImportItem>();
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("Element"))
            {
                string pfad = node["Pfad"].InnerText;
                if (!Path.IsPathRooted(pfad))
                    pfad = Path.Combine(folder, pfad);
                items.Add(new ablImportItem(node["Bezeichnung"].InnerText,
                    Convert.ToBoolean(node["Markiert"].InnerText),
                    Convert.ToInt32(node["VirtualRotation"].InnerText),
                    pfad));
            }
            return items;
        }

        public static void Save(string path, IEnumerable<ablImportItem> items)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("Ablauf");
                foreach (ablImportItem item in items)
                {
                    writer.WriteStartElement("Element");
                    writer.WriteElementString("Bezeichnung", item.Bezeichnung);
                    writer.WriteElementString("Markiert", item.Markiert.ToString());
                    writer.WriteElementString("VirtualRotation", item.VirtualRotation.ToString());
                    writer.WriteElementString("Pfad", item.Path);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
    }
}
