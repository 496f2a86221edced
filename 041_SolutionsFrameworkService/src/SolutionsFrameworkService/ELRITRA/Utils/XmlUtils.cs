using System.Xml;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    public static class XmlUtils
    {
        /// <summary>
        /// Loads the file into a new document when none is given, else saves the document to the file.
        /// </summary>
        public static void LoadOrSaveXMLDoc(ref XmlDocument xmlDoc, string fileName)
        {
            if (xmlDoc == null)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(fileName);
            }
            else
            {
                xmlDoc.Save(fileName);
            }
        }

        /// <summary>
        /// Appends an element with the given text (none when null) to the parent and returns it.
        /// </summary>
        public static XmlNode AddXmlNode(ref XmlDocument xmlDoc, string name, string value, XmlNode parent)
        {
            XmlNode node = xmlDoc.CreateElement(name);
            if (value != null)
            {
                node.InnerText = value;
            }
            return parent.AppendChild(node);
        }
    }
}
