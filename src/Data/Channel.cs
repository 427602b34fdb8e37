/*
 * A channel record as ChannelParser fills it from one child of a page's CHANNELS element.
 */
namespace AIMAPI.Classes.Data
{
    /// <summary>
    /// Every string field starts as an empty string and every flag as false, so a field left unset
    /// reads as "" or false, never null.
    /// </summary>
    public class Channel : Base
    {
        public string Location = "";
        public string Favourite = "";
        public bool ChannelOnline = false;
        /// <summary>
        /// The four button fields start at Disabled, the first ViewType member, and ChannelType
        /// below starts at ALIF.
        /// </summary>
        public ViewType ViewButton = ViewType.Disabled;
        public ViewType SharedButton = ViewType.Disabled;
        public ViewType ExclusiveButton = ViewType.Disabled;
        public ViewType ControlButton = ViewType.Disabled;
        public string Video1_TXId = "";
        public string Video1_Head = "";
        public string Video2_TXId = "";
        public string Video2_Head = "";
        public ChannelType ChannelType = ChannelType.ALIF;
        public string Audio_TXId = "";
        public string USB_TXId = "";
        public string Serial_TXId = "";
        public bool Sensitive = false;
    }
}
