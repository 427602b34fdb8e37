/*
 * Turns a server XML page into Channel objects, one per child node of each PAGE element's CHANNELS
 * element. The same XML also goes to the PageParser base, whose _errorcode decides whether a page
 * is read at all and whose _version is stamped on every channel. Text fields are copied as they
 * are; the view-button and channel-type texts are mapped to enums, and unknown values fall back to
 * a default.
 */
using System;
using System.Collections.Generic;
using AIMAPI.Classes.Data;
using System.Xml;

namespace AIMAPI.Classes.Parsers
{
    public class ChannelParser: PageParser
    {
        /// <summary>
        /// Filled by the constructor, in document order, across all PAGE elements.
        /// </summary>
        public List<Channel> Channels = new List<Channel>();

        public ChannelParser(string xml): base(xml, null)
        {
            // Prepare the XML document to need
            XmlDocument xmlDocument = new XmlDocument();
            // LoadXml throws XmlException on malformed input, so no channels are produced for such
            // a page.
            xmlDocument.LoadXml(xml);

            // Get page tags
            XmlNodeList nodeList = xmlDocument.GetElementsByTagName("PAGE");
            foreach (XmlNode topNode in nodeList)
            {
                // Channels are read only when the base parser left _errorcode empty; otherwise the
                // list stays empty.
                if (_errorcode == String.Empty)
                {                    
                    XmlNode ChannelNode = topNode.SelectSingleNode("CHANNELS");                    
                    if (ChannelNode != null)
                    {
                        // Enumerating an XmlNode visits every child node, so each child of
                        // CHANNELS, not only element children, becomes a Channel.
                        foreach (XmlNode node in ChannelNode)
                        {
                            Channel channel = new Channel();
                            // InnerXml keeps the raw child markup of the channel node alongside
                            // the parsed fields.
                            channel.Xml = node.InnerXml;
                            channel.APIVersion = _version;
                            channel.Id = GetNode(node, "ID");
                            channel.Name = GetNode(node, "NAME");
                            channel.Description = GetNode(node, "DESCRIPTION");
                            channel.Location = GetNode(node, "LOCATION");
                            channel.Favourite = GetNode(node, "FAVOURITE");
                            channel.ChannelOnline = Str2Bool(GetNode(node, "ONLINE"));
                            channel.ViewButton = getViewType(GetNode(node, "VIEW"));
                            channel.SharedButton = getViewType(GetNode(node, "SHARED"));
                            channel.ExclusiveButton = getViewType(GetNode(node, "EXCLUSIVE"));
                            channel.Video1_TXId = GetNode(node, "V1_TXID");
                            channel.Video1_Head = GetNode(node, "V1_HEAD");
                            channel.Video2_TXId = GetNode(node, "V2_TXID");
                            channel.Video2_Head = GetNode(node, "V2_HEAD");
                            channel.ChannelType = getChannelType(GetNode(node, "CTYPE"));
                            channel.Audio_TXId = GetNode(node, "AUDIO_TXID");
                            channel.USB_TXId = GetNode(node, "USB_TXID");
                            channel.Serial_TXId = GetNode(node, "SERIAL_TXID");
                            channel.Sensitive = Str2Bool(GetNode(node, "SENSITIVE"));
                            channel.ControlButton = getViewType(GetNode(node, "CONTROLDLG"));
                            Channels.Add(channel);
                        }
                    }
                }
            }
        }

        private ViewType getViewType(string view)
        {
            // Matching is case-insensitive: "Enabled" and "ENABLED" both map to Enabled.
            view = view.ToLower();

            // Any text other than the three known words, including an empty string, leaves
            // Disabled.
            ViewType retValue = ViewType.Disabled;

            if (view == "disabled") retValue = ViewType.Disabled;
            if (view == "enabled") retValue = ViewType.Enabled;
            if (view == "hidden") retValue = ViewType.Hidden;

            return retValue;
        }

        private ChannelType getChannelType(string view)
        {
            view = view.ToLower();

            // Only "rdp" changes the result; every other text, including empty, gives ALIF.
            ChannelType retValue = ChannelType.ALIF;

            if (view == "alif") retValue = ChannelType.ALIF;
            if (view == "rdp") retValue = ChannelType.RDP;

            return retValue;
        }
    }
}
