/*
 * Channel, preset and CUSB pages through ChannelParser, PresetParser and CUSBParser, on PAGE
 * replies.
 */
using AIMAPI.Classes.Data;
using AIMAPI.Classes.Parsers;
using Xunit;

namespace AIMAPI.Tests
{
    /// <summary>
    /// Builds PAGE replies by hand and runs them through the three page parsers. The tests check
    /// each field mapping, the parsing of flag and enum text regardless of case, and the fallbacks
    /// for missing or unknown text. CUSBParser is given caller-chosen element names. One reply
    /// carries an ERRORS element next to records of every kind, and it must yield no records from
    /// any parser while still reporting its error.
    /// </summary>
    public class PageParserTests
    {
        /// <summary>
        /// CUSBParser has to find its container and fields under these names instead of fixed ones,
        /// and it compares the KIND text with CUSBAcceptCommandName to choose the device type.
        /// </summary>
        private static readonly CUSBNaming Naming = new CUSBNaming
        {
            ContainerNode = "BOXES", NameKeyword = "LABEL", IpKeyword = "ADDR", ConnectedToKeyword = "PEER",
            CUSBTypeKeyword = "KIND", CUSBAcceptCommandName = "accept"
        };

        /// <summary>
        /// Each record is expected to copy this VERSION text into its APIVersion, so "4" shows up
        /// in every record's assertions.
        /// </summary>
        private static string Page(string inner)
        {
            return "<PAGE><VERSION>4</VERSION>" + inner + "</PAGE>";
        }

        [Fact]
        public void ChannelPageFillsEachChannel()
        {
            // The first channel sets every text field, and the second leaves most of them out so
            // that the defaults and fallbacks can be checked.
            var parser = new ChannelParser(Page("<CHANNELS>" +
                "<CHANNEL><ID>c1</ID><NAME>Main</NAME><DESCRIPTION>d</DESCRIPTION><LOCATION>l</LOCATION>" +
                "<FAVOURITE>f</FAVOURITE><ONLINE>1</ONLINE><VIEW>Enabled</VIEW><SHARED>HIDDEN</SHARED>" +
                "<EXCLUSIVE>disabled</EXCLUSIVE><CONTROLDLG>enabled</CONTROLDLG><V1_TXID>t1</V1_TXID>" +
                "<V1_HEAD>h1</V1_HEAD><V2_TXID>t2</V2_TXID><V2_HEAD>h2</V2_HEAD><CTYPE>RDP</CTYPE>" +
                "<AUDIO_TXID>a</AUDIO_TXID><USB_TXID>u</USB_TXID><SERIAL_TXID>s</SERIAL_TXID></CHANNEL>" +
                "<CHANNEL><ID>c2</ID><SENSITIVE>1</SENSITIVE><ONLINE>true</ONLINE><VIEW>open</VIEW><CTYPE>other</CTYPE></CHANNEL></CHANNELS>"));

            Assert.Equal(2, parser.Channels.Count);
            var first = parser.Channels[0];
            Assert.Equal(new[] {"c1", "Main", "d", "l", "f", "t1", "h1", "t2", "h2", "a", "u", "s", "4"},
                new[] {first.Id, first.Name, first.Description, first.Location, first.Favourite, first.Video1_TXId,
                    first.Video1_Head, first.Video2_TXId, first.Video2_Head, first.Audio_TXId, first.USB_TXId,
                    first.Serial_TXId, first.APIVersion});
            // ONLINE "1" reads as true, and an absent SENSITIVE element reads as false.
            Assert.True(first.ChannelOnline);
            Assert.False(first.Sensitive);
            // "Enabled", "HIDDEN", "disabled" and "enabled" map to their view types, so the view
            // text is matched without regard to case.
            Assert.Equal(new[] {ViewType.Enabled, ViewType.Hidden, ViewType.Disabled, ViewType.Enabled},
                new[] {first.ViewButton, first.SharedButton, first.ExclusiveButton, first.ControlButton});
            Assert.Equal(ChannelType.RDP, first.ChannelType);

            var second = parser.Channels[1];
            // ONLINE "true" also counts as online, and SENSITIVE "1" as sensitive.
            Assert.True(second.ChannelOnline);
            Assert.True(second.Sensitive);
            // Unrecognised text falls back: VIEW "open" becomes Disabled and CTYPE "other" becomes
            // ALIF.
            Assert.Equal(ViewType.Disabled, second.ViewButton);
            Assert.Equal(ChannelType.ALIF, second.ChannelType);
        }

        [Fact]
        public void PresetPageFillsEachPreset()
        {
            // The second preset has the non-numeric TOTALPAIRS "n/a" and a lower-case ACTIVE, so
            // it exercises the numeric fallback and case handling.
            var parser = new PresetParser(Page("<PRESVALS>" +
                "<PRESET><ID>p1</ID><NAME>Day</NAME><DESCRIPTION>d</DESCRIPTION><TOTALPAIRS>5</TOTALPAIRS>" +
                "<PROBLEMPAIRS>1</PROBLEMPAIRS><ACTIVE>FULL</ACTIVE><RXCOUNT>2</RXCOUNT><VIEW>enabled</VIEW>" +
                "<SHARED>hidden</SHARED><EXCLUSIVE>Enabled</EXCLUSIVE><CONTROLDLG>x</CONTROLDLG></PRESET>" +
                "<PRESET><ID>p2</ID><TOTALPAIRS>n/a</TOTALPAIRS><ACTIVE>partial</ACTIVE></PRESET></PRESVALS>"));

            Assert.Equal(2, parser.Presets.Count);
            var first = parser.Presets[0];
            Assert.Equal(new[] {"p1", "Day", "d", "4"}, new[] {first.Id, first.Name, first.Description, first.APIVersion});
            // TOTALPAIRS, PROBLEMPAIRS and RXCOUNT are read as integers: "5", "1" and "2" become
            // 5, 1 and 2.
            Assert.Equal(new[] {5, 1, 2}, new[] {first.Pairs, first.ProblemPairs, first.RXCount});
            Assert.Equal(ActiveType.Full, first.Active);
            // CONTROLDLG "x" is unrecognised text, so the control button falls back to Disabled.
            Assert.Equal(new[] {ViewType.Enabled, ViewType.Hidden, ViewType.Enabled, ViewType.Disabled},
                new[] {first.ViewButton, first.SharedButton, first.ExclusiveButton, first.ControlButton});

            // A non-numeric pair count gives 0, and ACTIVE "partial" maps to Partial.
            Assert.Equal(0, parser.Presets[1].Pairs);
            Assert.Equal(ActiveType.Partial, parser.Presets[1].Active);
        }

        [Fact]
        public void CUSBPageFollowsTheCallersNaming()
        {
            var parser = new CUSBParser(Page("<BOXES>" +
                "<BOX><ID>u1</ID><LABEL>Cam</LABEL><ADDR>10.0.0.7</ADDR><PEER>d1</PEER><ONLINE>1</ONLINE>" +
                "<KIND>accept</KIND></BOX><BOX><ID>u2</ID><KIND>Accept</KIND></BOX></BOXES>"), Naming);

            Assert.Equal(2, parser.CUSB.Count);
            var first = parser.CUSB[0];
            // There is no MAC element in the box, yet MacAddress is expected to equal the ID text
            // "u1".
            Assert.Equal(new[] {"u1", "Cam", "10.0.0.7", "d1", "u1", "4"},
                new[] {first.Id, first.Name, first.IPAddress, first.ConnectedTo, first.MacAddress, first.APIVersion});
            Assert.True(first.Online);
            // KIND "accept" equals CUSBAcceptCommandName and gives RX, while the second box's
            // "Accept" differs only in case and gives TX, so this comparison does respect case.
            Assert.Equal(DeviceType.RX, first.Type);
            Assert.Equal(DeviceType.TX, parser.CUSB[1].Type);
        }

        [Fact]
        public void ErrorPageGivesNoRecordsAndReportsTheError()
        {
            // The reply holds an error and also a channel, a preset and a box, so the empty
            // results below come from the error rather than from missing records.
            var xml = Page("<ERRORS><ERROR><CODE>E2</CODE><MSG>busy</MSG></ERROR></ERRORS>" +
                           "<CHANNELS><CHANNEL><ID>c1</ID></CHANNEL></CHANNELS><PRESVALS><PRESET><ID>p1</ID></PRESET></PRESVALS>" +
                           "<BOXES><BOX><ID>u1</ID></BOX></BOXES>");
            var channels = new ChannelParser(xml);
            Assert.Empty(channels.Channels);
            Assert.Empty(new PresetParser(xml).Presets);
            Assert.Empty(new CUSBParser(xml, Naming).CUSB);
            // Error is filled from ERRORS/ERROR CODE and MSG, read through the upper-case element
            // names of the page reply.
            Assert.True(channels.Error.IsError);
            Assert.Equal("E2", channels.Error.Code);
            Assert.Equal("busy", channels.Error.Message);
        }
    }
}
