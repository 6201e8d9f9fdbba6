using System.Xml;

namespace SolreTro
{
    public static class XmlHelper
    {
        /// <summary>
        /// Sets the text of the first node of that name; when there is none, one is added under
        /// the root, so older files gain new nodes.
        /// </summary>
        public static void SetXmlNode(XmlDocument doc, string name, string value)
        {
            XmlNode node = doc.GetElementsByTagName(name)[0];
            if (node == null)
            {
                node = doc.CreateElement(name);
                doc.DocumentElement.AppendChild(node);
            }
            node.InnerText = value;
        }
    }
}
