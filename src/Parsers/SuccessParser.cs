/*
 * The base of the params replies: it reads each params element's version and its errors/error
 * code and message.
 */
namespace AIMAPI.Classes.Parsers
{
    public class SuccessParser : ParserBase
    {
        public SuccessParser(string xml)
            : base(xml, "params", "version", "errors/error/code", "errors/error/msg")
        {
        }
    }
}
