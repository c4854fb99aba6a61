using System;
using System.IO;
using System.Xml;

namespace Comparer
{
    /// <summary>
    /// Identifies a ROM image by the ID bytes that each definition names.
    /// </summary>
    public class ROM
    {
        private ROM()
        {
        }

        /// <summary>
        /// Returns the xmlid of the first definition under DefinitionDirectory whose internalidhex
        /// stands at its internalidaddress in the image, or null when none does.
        /// </summary>
        public static string GetXmlId(string fileName)
        {
            string[] allFiles = Directory.GetFiles(Definition.DefinitionDirectory, "*.xml", SearchOption.AllDirectories);
            foreach (string path in allFiles)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path);

                XmlNode xmlId = doc.SelectSingleNode("//romid/xmlid");
                XmlNode address = doc.SelectSingleNode("//romid/internalidaddress");
                XmlNode idHex = doc.SelectSingleNode("//romid/internalidhex");
                if (xmlId != null && address != null && idHex != null)
                {
                    int offset = Int32.Parse(address.InnerText, System.Globalization.NumberStyles.HexNumber);
                    byte[] id = ROMTable.Read(fileName, offset, idHex.InnerText.Length / 2, 1).ToArray();
                    if (string.Equals(BitConverter.ToString(id).Replace("-", ""), idHex.InnerText, StringComparison.OrdinalIgnoreCase))
                    {
                        return xmlId.InnerText;
                    }
                }
            }
            return null;
        }
    }
}
