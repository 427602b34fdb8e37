/*
 * The base of the PAGE replies: it reads each PAGE element's VERSION and its ERRORS/ERROR code and
 * message. The naming is taken as its callers pass it; nothing here reads it.
 */
using AIMAPI.Classes.Data;

namespace AIMAPI.Classes.Parsers
{
    public class PageParser : ParserBase
    {
        public PageParser(string xml, CUSBNaming naming)
            : base(xml, "PAGE", "VERSION", "ERRORS/ERROR/CODE", "ERRORS/ERROR/MSG")
        {
        }
    }
}
