/*
 * Shared record fields, every one defaulting to an empty string.
 */
namespace AIMAPI.Classes.Data
{
    public class Base
    {
        public string Xml = "";
        public string APIVersion = "";
        public string Id = "";
        public string Name = "";
        public string Description = "";
    }
}
