/*
 * Login and device-list replies through LoginParser and DeviceParser, on params replies; hidden
 * values are built with the ViewSet stand-in.
 */
using AIMAPI.Classes.Data;
using AIMAPI.Classes.Parsers;
using Xunit;

namespace AIMAPI.Tests
{
    /// <summary>
    /// Builds params replies with version 4 and runs them through LoginParser and DeviceParser. The
    /// tests check the login fields, each device field with its flag and number parsing, and the
    /// status and model lookups. Model naming depends on the OEM passed in. A reply holding errors
    /// must give no devices but a filled Error.
    /// </summary>
    public class ParamsParserTests
    {
        /// <summary>
        /// The params element is the root SuccessParser looks for, so version and errors/error are
        /// read relative to it.
        /// </summary>
        private static string Reply(string inner)
        {
            return "<reply><params><version>4</version>" + inner + "</params></reply>";
        }

        [Fact]
        public void LoginReplyGivesSuccessVersionTimeStampAndToken()
        {
            // A success value of "1" counts as success.
            var login = new LoginParser(Reply("<timestamp>t1</timestamp><success>1</success><token>k9</token>"));
            Assert.True(login.Success);
            Assert.Equal("4", login.Version);
            Assert.Equal("t1", login.TimeStamp);
            Assert.Equal("k9", login.Token);

            // Here the success text is lookup value 7169 rather than "1", and the token is empty,
            // so the login must count as refused.
            var refused = new LoginParser(Reply("<timestamp>t1</timestamp><success>" + ViewSet.ReplacePlugin(7169) +
                                                "</success><token></token>"));
            Assert.False(refused.Success);
        }

        [Fact]
        public void DeviceListFillsEachDevice()
        {
            // The first item covers every mapped element with lower-case type "rx". The second
            // item is a TX with only a version lookup value and a plain-text status.
            var parser = new DeviceParser(Reply("<device>" +
                "<item><id>d1</id><name>Desk</name><type>rx</type><serial_number>S1</serial_number>" +
                "<mac_address0>m0</mac_address0><online0>TRUE</online0><online1>0</online1>" +
                "<ip_address0>10.0.0.9</ip_address0><configured>1</configured><trusted>yes</trusted>" +
                "<status>" + ViewSet.ReplacePlugin(2693) + "</status><count_transmitter_channels>3</count_transmitter_channels>" +
                "<count_users>many</count_users><connection_endtime>e</connection_endtime></item>" +
                "<item><id>d2</id><type>tx</type><version>" + ViewSet.ReplacePlugin(1214) + "</version>" +
                "<status>running_backup_firmware</status></item></device>"), OEM.Altaria);

            Assert.False(parser.Error.IsError);
            Assert.Equal(2, parser.Devices.Count);
            var rx = parser.Devices[0];
            // The numbering shifts by one: IPAddress1 comes from ip_address0, and Online1 and
            // Online2 below come from online0 and online1.
            Assert.Equal(new[] {"d1", "Desk", "S1", "m0", "10.0.0.9", "e", "4"},
                new[] {rx.Id, rx.Name, rx.SerialNumber, rx.MacAddress0, rx.IPAddress1, rx.ConnnectionEndTime, rx.APIVersion});
            // online0 "TRUE" and configured "1" read as true, while online1 "0" and trusted "yes"
            // read as false.
            Assert.Equal(new[] {true, false, true, false}, new[] {rx.Online1, rx.Online2, rx.Configured, rx.Trusted});
            Assert.Equal(DeviceType.RX, rx.Type);
            // Status lookup value 2693 maps to Online.
            Assert.Equal(DeviceStatus.Online, rx.Status);
            Assert.Equal(3, rx.CountTransmitterChannels);
            // The non-numeric count_users "many" gives 0.
            Assert.Equal(0, rx.CountUsers);
            // With OEM.Altaria the model is lookup value 9309, the same value DeviceInfoTests
            // expects for Altaria with an empty version.
            Assert.Equal(ViewSet.ReplacePlugin(9309), rx.DeviceInfo.Model);

            var tx = parser.Devices[1];
            Assert.Equal(DeviceType.TX, tx.Type);
            Assert.Equal(DeviceStatus.RunningBackupFirmware, tx.Status);
            // Version lookup value 1214 with no variant under Altaria is expected to give model
            // 9561 with two video heads.
            Assert.Equal(ViewSet.ReplacePlugin(9561), tx.DeviceInfo.Model);
            Assert.Equal(2, tx.DeviceInfo.VideoHeads);
        }

        [Theory]
        [InlineData(7169, DeviceStatus.Offline)]
        [InlineData(7172, DeviceStatus.Rebooting)]
        [InlineData(1214, DeviceStatus.Upgrading)]
        public void DeviceStatusFollowsItsLookupValue(int id, DeviceStatus status)
        {
            // The item carries only a status, so the status mapping is checked with every other
            // field absent.
            var parser = new DeviceParser(Reply("<device><item><status>" + ViewSet.ReplacePlugin(id) +
                                                "</status></item></device>"), OEM.None);
            Assert.Equal(status, parser.Devices[0].Status);
        }

        [Fact]
        public void ErrorReplyGivesNoDevicesAndReportsTheError()
        {
            // The error sits under params next to a device item, and the item must be dropped.
            var parser = new DeviceParser(Reply("<errors><error><code>E7</code><msg>denied</msg></error></errors>" +
                                                "<device><item><id>d1</id></item></device>"), OEM.None);
            Assert.Empty(parser.Devices);
            Assert.True(parser.Error.IsError);
            Assert.Equal("E7", parser.Error.Code);
            Assert.Equal("denied", parser.Error.Message);
        }
    }
}
