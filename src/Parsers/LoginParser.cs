/*
 * Reads a login reply. For each params element it copies the version, timestamp and token text and
 * sets the success flag. With several params elements the last one wins; with none, the strings
 * stay null and Success stays false.
 */
using System.Xml;

namespace AIMAPI.Classes.Parsers
{
    public class LoginParser
    {
        private string _version;
        private string _timeStamp;
        private bool _success = false;
        private string _token;

        public LoginParser(string xml)
        {
            var xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            var nodelist = xmldoc.GetElementsByTagName("params");
            foreach (XmlNode node in nodelist)
            {
                // SelectSingleNode returns null for a missing child, so a params element without
                // version, timestamp, success or token throws a NullReferenceException here.
                _version = node.SelectSingleNode("version").InnerText;
                _timeStamp = node.SelectSingleNode("timestamp").InnerText;
                var result = node.SelectSingleNode("success").InnerText;
                // Only a match with this single lookup value means failure; any other text,
                // including an empty value, counts as success.
                if (result == ViewSet.ReplacePlugin(7169))
                    _success = false;
                else
                    _success = true;
                _token = node.SelectSingleNode("token").InnerText;
            }
        }

        public bool Success
        {
            get { return _success; }
        }

        public string Version
        {
            get { return _version; }
        }

        public string TimeStamp
        {
            get { return _timeStamp; }
        }

        public string Token
        {
            get { return _token; }
        }
    }
}
