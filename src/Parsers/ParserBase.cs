/*
 * What SuccessParser and PageParser share: for each root element of a reply it reads the version
 * and the first error's code and message, and it holds the helpers the parsers read fields with.
 * With several root elements the last one wins; a reply without an error leaves _errorcode empty.
 */
using System.Xml;
using AIMAPI.Classes.General;

namespace AIMAPI.Classes.Parsers
{
    public abstract class ParserBase
    {
        protected string _version = "";
        protected string _errorcode = "";

        public ErrorMessage Error = new ErrorMessage();

        protected ParserBase(string xml, string root, string version, string code, string message)
        {
            var xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            foreach (XmlNode node in xmldoc.GetElementsByTagName(root))
            {
                _version = GetNode(node, version);
                _errorcode = GetNode(node, code);
                Error.IsError = _errorcode != "";
                Error.Code = _errorcode;
                Error.Message = GetNode(node, message);
            }
        }

        protected string GetNode(XmlNode node, string name)
        {
            var child = node.SelectSingleNode(name);
            return child == null ? "" : child.InnerText;
        }

        protected bool Str2Bool(string value)
        {
            value = value.ToLower();
            return value == "1" || value == "true";
        }

        protected int Str2Int(string value)
        {
            return Useful.Str2Int(value);
        }
    }
}
