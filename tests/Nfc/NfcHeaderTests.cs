/*
 * Parses a tag image built by TagImage with NFCHeader.TryLoad. It checks the fields of each
 * header, the interaction flags of the general header, and that GetBytes returns exactly the bytes
 * read. It also checks that a header whose CRC does not match is refused with an error naming that
 * header.
 */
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

            // The error text is the failure message, so a failed load shows why.
            Assert.True(header.TryLoad(image, out string error), error);
            Assert.Equal(2, header.GeneralNfcHeader.Version);
            Assert.Equal(0x1234, header.GeneralNfcHeader.Identifier);
            Assert.Equal(TagImage.Serial, header.DeviceInfoNfcHeader.SerialNumber);
            Assert.Equal(TagImage.Oem, header.OEMInfoHeader.OEMId);
            Assert.Equal("MC-01", header.OEMInfoHeader.MachineCode);
            Assert.Equal(TagImage.Project, header.StoneNfcHeader.ProjectGuid);
            Assert.Equal(7u, header.StoneNfcHeader.VariablesGeometry);
            // Size counts the header bytes only. The first Size bytes of the image must come back
            // unchanged from GetBytes.
            Assert.Equal(296, header.Size);
            Assert.Equal(image.Take(header.Size), header.GetBytes());
        }

        [Fact]
        public void InteractionFlags_AreReadWhereTheyAreWritten()
        {
            // general header flags: written from RF (bit 7) and processing error (bit 5)
            byte[] image = TagImage.Build();
            // Keeps the first five bytes of the general header, puts 0xA0 (0x80 | 0x20) in the
            // flag byte and recomputes the CRC, so the header still loads with only those two bits
            // set.
            TagImage.WithCrc(new byte[] { image[0], image[1], image[2], image[3], image[4], 0xA0 }).CopyTo(image, 0);
            var header = new NFCHeader();

            Assert.True(header.TryLoad(image, out string error), error);
            Assert.True(header.GeneralNfcHeader.WrittenFromRF);
            Assert.False(header.GeneralNfcHeader.ProcessedByDevice);
            Assert.True(header.GeneralNfcHeader.ProcessedError);
            Assert.Equal(image.Take(header.Size), header.GetBytes());
        }

        [Fact]
        public void TryLoad_RejectsAHeaderWithAWrongCrc()
        {
            byte[] image = TagImage.Build();
            // GeneralNFCHeader.Size + 3 falls inside the second header, so flipping that byte
            // breaks its CRC. The error starts with that header's type name.
            image[GeneralNFCHeader.Size + 3] ^= 0xFF;

            Assert.False(new NFCHeader().TryLoad(image, out string error));
            Assert.StartsWith(nameof(DeviceInfoNFCHeader), error);
        }
    }
}
