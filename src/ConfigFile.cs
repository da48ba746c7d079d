/*
 * Loads an XML file once at construction and answers lookups by element tag name anywhere in the
 * document.
 */
using System.Xml;

namespace Quabeto.Bot {
    public class ConfigFile {
        XmlDocument xdoc;
        public ConfigFile(string Filename) {
            xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(Filename);
        }
        public string Setting(string SettingName) {
            XmlNodeList lst = xdoc.GetElementsByTagName(SettingName);
            // If no element has this tag, the indexer yields null, so reading InnerXml throws
            // NullReferenceException.
            return lst[0].InnerXml;
        }
        public string[] Settings(string SettingName) {
            XmlNodeList lst = xdoc.GetElementsByTagName(SettingName);
            string[] values = new string[lst.Count];
            for(int i = 0; i < lst.Count; i++)
                values[i] = lst[i].InnerXml;
            return values;
        }
    }
}
