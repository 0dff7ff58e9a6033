using System.Linq;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using Xunit;

namespace ObvaVex.Tests.Nfc
{
    public class NfcHeaderTests
    {
        [Fact]
        public void TryLoad_ReadsTheFiveHeaders()
        {
            byte[] image = TagImage.Build();
            var header = new NFCHeader();

            Assert.True(header.TryLoad(image, out string error), error);
            Assert.Equal(2, header.GeneralNfcHeader.Version);
            Assert.Equal(0x1234, header.GeneralNfcHeader.Identifier);
            Assert.Equal(TagImage.Serial, header.DeviceInfoNfcHeader.SerialNumber);
            Assert.Equal(TagImage.Oem, header.OEMInfoHeader.OEMId);
            Assert.Equal("MC-01", header.OEMInfoHeader.MachineCode);
            Assert.Equal(TagImage.Project, header.StoneNfcHeader.ProjectGuid);
            Assert.Equal(7u, header.StoneNfcHeader.VariablesGeometry);
            Assert.Equal(296, header.Size);
            Assert.Equal(image.Take(header.Size), header.GetBytes());
        }

        [Fact]
        public void TryLoad_RejectsAHeaderWithAWrongCrc()
        {
            byte[] image = TagImage.Build();
            image[GeneralNFCHeader.Size + 3] ^= 0xFF;

            Assert.False(new NFCHeader().TryLoad(image, out string error));
            Assert.StartsWith(nameof(DeviceInfoNFCHeader), error);
        }
    }
}
