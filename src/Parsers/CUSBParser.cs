/*
 * Builds CUSB device records from a server XML page, one per child node of the container element
 * under each PAGE. The container and most field tags come from the CUSBNaming passed in, so one
 * parser serves every naming scheme; the same naming object is also given to the PageParser base.
 * Devices are read only when the base left _errorcode empty.
 */
using System;
using System.Collections.Generic;
using AIMAPI.Classes.Data;
using System.Xml;
using AIMAPI.Classes.General;

namespace AIMAPI.Classes.Parsers
{
    public class CUSBParser : PageParser
    {
        public List<CUSB> CUSB = new List<CUSB>();

        public CUSBParser(string xml, CUSBNaming cusbnaming) : base(xml, cusbnaming)
        {
            // Prepare the XML document to need
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            // Get page tags
            XmlNodeList nodeList = xmlDocument.GetElementsByTagName("PAGE");
            foreach (XmlNode topNode in nodeList)
            {
                if (_errorcode == String.Empty)
                {
                    // cusbnaming must be non-null, because the container tag name is read from it.
                    XmlNode containerNode = topNode.SelectSingleNode(cusbnaming.ContainerNode);
                    if (containerNode != null)
                    {
                        foreach (XmlNode node in containerNode)
                        {
                            CUSB cusb = new CUSB();
                            cusb.Xml = node.InnerXml;
                            cusb.APIVersion = _version;
                            cusb.Id = GetNode(node, "ID");
                            cusb.Name = GetNode(node, cusbnaming.NameKeyword);
                            cusb.IPAddress = GetNode(node, cusbnaming.IpKeyword);
                            // MacAddress is filled from the same ID element as Id.
                            cusb.MacAddress = GetNode(node, "ID");
                            cusb.ConnectedTo = GetNode(node, cusbnaming.ConnectedToKeyword);
                            cusb.Online = Str2Bool(GetNode(node, "ONLINE"));
                            string type = GetNode(node, cusbnaming.CUSBTypeKeyword);
                            // The comparison is exact and case-sensitive: only a type equal to
                            // CUSBAcceptCommandName gives RX, and anything else, including a
                            // missing value, gives TX.
                            if (type == cusbnaming.CUSBAcceptCommandName) cusb.Type = DeviceType.RX;
                            else cusb.Type = DeviceType.TX;
                            CUSB.Add(cusb);
                        }
                    }
                }
            }
        }
    }
}
