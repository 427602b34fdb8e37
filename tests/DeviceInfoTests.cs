/*
 * DeviceInfo's model and head rules, and the OEM renaming.
 */
using AIMAPI.Classes.Data;
using AIMAPI.Classes.General;
using Xunit;

namespace AIMAPI.Tests
{
    /// <summary>
    /// Builds DeviceInfo values from a device type, a version text, a variant text and sometimes an
    /// OEM, and compares Model, VideoHeads and ToString with fixed names or with ViewSet lookup
    /// values. An empty version gives a named model per type, a known version and variant give a
    /// looked-up model, and anything else falls back to HDDXP.
    /// </summary>
    public class DeviceInfoTests
    {
        [Fact]
        public void EmptyVersionNamesTheTransmitterAndReceiverModels()
        {
            // With an empty version, ToString is expected to give the same lookup value that the
            // OEM.None row below expects from Model.
            var tx = new DeviceInfo(DeviceType.TX, "", "");
            Assert.Equal(ViewSet.ReplacePlugin(8813), tx.ToString());
            Assert.Equal(1, tx.VideoHeads);
            Assert.Equal("KVX-DP", new DeviceInfo(DeviceType.RX, "", "").Model);
        }

        [Fact]
        public void VariantPicksTheModelAndUnknownsFallBackToHDDXP()
        {
            var version = ViewSet.ReplacePlugin(7172);
            var known = new DeviceInfo(DeviceType.TX, version, ViewSet.ReplacePlugin(8854));
            Assert.Equal(ViewSet.ReplacePlugin(8910), known.Model);
            Assert.Equal(1, known.VideoHeads);

            // An unknown variant still keeps the one video head of the known version, though the
            // model falls back to HDDXP.
            var unknownVariant = new DeviceInfo(DeviceType.RX, version, "other");
            Assert.Equal("HDDXP", unknownVariant.Model);
            Assert.Equal(1, unknownVariant.VideoHeads);

            // An unknown version gives HDDXP and zero heads.
            var unknownVersion = new DeviceInfo(DeviceType.TX, "other", "");
            Assert.Equal("HDDXP", unknownVersion.Model);
            Assert.Equal(0, unknownVersion.VideoHeads);
        }

        [Theory]
        [InlineData(OEM.Altaria, 9309)]
        [InlineData(OEM.Blackbox, 9599)]
        [InlineData(OEM.None, 8813)]
        public void OemRenamesTheModel(OEM oem, int model)
        {
            Assert.Equal(ViewSet.ReplacePlugin(model), new DeviceInfo(DeviceType.TX, "", "", oem).Model);
        }
    }
}
