/*
 * Builds Preset objects from a server XML page, one per child node of each PAGE element's PRESVALS
 * element. The XML is also handed to the PageParser base, whose empty _errorcode is the condition
 * for reading a page and whose _version is copied to each preset. Counts go through Str2Int, and
 * the active state and button texts are mapped to enums, with unknown texts falling to a default.
 */
using System;
using System.Collections.Generic;
using AIMAPI.Classes.Data;
using System.Xml;

namespace AIMAPI.Classes.Parsers
{
    public class PresetParser : PageParser
    {
        /// <summary>
        /// Filled by the constructor in document order, across every PAGE element.
        /// </summary>
        public List<Preset> Presets = new List<Preset>();

        public PresetParser(string xml): base(xml, null)
        {
            // Prepare the XML document to need
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            // Get page tags
            XmlNodeList nodeList = xmlDocument.GetElementsByTagName("PAGE");
            foreach (XmlNode topNode in nodeList)
            {
                // Presets are read only when the base parser reported no error code.
                if (_errorcode == String.Empty)
                {                    
                    XmlNode presvals = topNode.SelectSingleNode("PRESVALS");                    
                    if (presvals != null)
                    {
                        // Every child node of PRESVALS, not only elements, produces a Preset.
                        foreach (XmlNode node in presvals)
                        {
                            Preset preset = new Preset();
                            preset.Xml = node.InnerXml;
                            preset.APIVersion = _version;
                            preset.Id = GetNode(node, "ID");
                            preset.Name = GetNode(node, "NAME");
                            preset.Description = GetNode(node, "DESCRIPTION");
                            preset.Pairs = Str2Int(GetNode(node, "TOTALPAIRS"));
                            preset.ProblemPairs = Str2Int(GetNode(node, "PROBLEMPAIRS"));
                            preset.Active = GetActiveType(GetNode(node, "ACTIVE"));
                            preset.RXCount = Str2Int(GetNode(node, "RXCOUNT"));
                            preset.ViewButton = getViewType(GetNode(node, "VIEW"));
                            preset.SharedButton = getViewType(GetNode(node, "SHARED"));
                            preset.ExclusiveButton = getViewType(GetNode(node, "EXCLUSIVE"));                           
                            preset.ControlButton = getViewType(GetNode(node, "CONTROLDLG"));
                            Presets.Add(preset);
                        }
                    }
                }
            }
        }

        private ViewType getViewType(string view)
        {
            // Lower-casing first makes "Hidden" and "HIDDEN" both map to Hidden.
            view = view.ToLower();

            // Texts other than the three known words fall back to Disabled.
            ViewType retValue = ViewType.Disabled;

            if (view == "disabled") retValue = ViewType.Disabled;
            if (view == "enabled") retValue = ViewType.Enabled;
            if (view == "hidden") retValue = ViewType.Hidden;

            return retValue;
        }

        private ActiveType GetActiveType(string view)
        {
            view = view.ToLower();

            // Only "full" and "partial", in any letter case, change the result; anything else,
            // including empty, gives None.
            ActiveType retValue = ActiveType.None;

            if (view == "full") retValue = ActiveType.Full;
            if (view == "partial") retValue = ActiveType.Partial;

            return retValue;
        }
    }
}
