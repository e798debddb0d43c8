using System.Xml;

namespace XML_Tools
{
    /// <summary>
    /// Reads the text of a node's child element, or the value of one of its attributes. The ref
    /// forms return false and leave the value as it was when nothing can be read.
    /// </summary>
    public class XmlHelper
    {
        public static bool GetItemValue(XmlNode node, string sItem, ref string sValue)
        {
            XmlNode itemNode = (node == null) ? null : node.SelectSingleNode(sItem);
            if (itemNode == null)
            {
                return false;
            }
            sValue = itemNode.InnerText;
            return true;
        }

        public static bool GetItemValue(XmlNode node, string sItem, ref uint nValue)
        {
            string sValue = "";
            uint nRead;
            if (!GetItemValue(node, sItem, ref sValue) || !uint.TryParse(sValue, out nRead))
            {
                return false;
            }
            nValue = nRead;
            return true;
        }

        public static bool GetAttributeValue(XmlNode node, string sAttribute, ref string sValue)
        {
            XmlAttribute attribute = (node == null || node.Attributes == null) ? null : node.Attributes[sAttribute];
            if (attribute == null)
            {
                return false;
            }
            sValue = attribute.Value;
            return true;
        }

        public static string GetAttributeValue(XmlNode node, string sAttribute)
        {
            string sValue = "";
            GetAttributeValue(node, sAttribute, ref sValue);
            return sValue;
        }
    }
}
