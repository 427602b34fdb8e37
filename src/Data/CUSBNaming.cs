/*
 * The tag names of one CUSB naming scheme: the container element, the field tags, and the type text
 * that marks a receiver. The caller fills it and hands it to CUSBParser.
 */
namespace AIMAPI.Classes.Data
{
    public class CUSBNaming
    {
        public string ContainerNode;
        public string NameKeyword;
        public string IpKeyword;
        public string ConnectedToKeyword;
        public string CUSBTypeKeyword;
        public string CUSBAcceptCommandName;
    }
}
