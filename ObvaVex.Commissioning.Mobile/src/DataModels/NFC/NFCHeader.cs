/*
 * Parses and rebuilds the full NFC header as fixed-size blocks laid back to back: general, device
 * info, OEM info and stone, plus an application block only when the general block's Version is
 * above 1. TryLoad walks the input with a running offset, gives each block its own slice and stops
 * at the first block that fails. Size and GetBytes read GeneralNfcHeader, which only TryLoad sets,
 * so they need a load first. GetBytes writes the blocks in the order TryLoad reads them.
 */
using System;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    public class NFCHeader
    {
        /// <summary>
        /// The General NFC Header
        /// </summary>
        public GeneralNFCHeader GeneralNfcHeader { get; private set; }

        /// <summary>
        /// The Device Info NFC Header
        /// </summary>
        public DeviceInfoNFCHeader DeviceInfoNfcHeader { get; private set; }

        /// <summary>
        /// The OEM Info NFC Header
        /// </summary>
        public OEMInfoNFCHeader OEMInfoHeader { get; private set; }

        /// <summary>
        /// The Stone NFC Header
        /// </summary>
        public StoneNFCHeader StoneNfcHeader { get; private set; }

        /// <summary>
        /// Application NFC Header
        /// </summary>
        public ApplicationNFCHeader ApplicationNfcHeader { get; private set; }

        /// <summary>
        /// These are the layout sizes without and with the application block; both are sums of
        /// static block sizes, so no loaded instance is needed.
        /// </summary>
        public static int SizeV1 => GeneralNFCHeader.Size + DeviceInfoNFCHeader.Size + OEMInfoNFCHeader.Size + StoneNFCHeader.Size;

        public static int SizeV2 => GeneralNFCHeader.Size + DeviceInfoNFCHeader.Size + OEMInfoNFCHeader.Size + StoneNFCHeader.Size + ApplicationNFCHeader.Size;

        public int Size
        {
            get
            {
                // Example: Version 2 gives SizeV2, and Version 1 or 0 gives SizeV1. This test must
                // match the ones in TryLoad and GetBytes, or the buffer size and the written
                // blocks disagree.
                if (GeneralNfcHeader.Version > 1)
                {
                    return SizeV2;

                }
                return SizeV1;
            }
        }

        public bool TryLoad(byte[] readedBytes, out string error)
        {
            // Each block is assigned to its property before it loads. After a failure, the
            // properties up to the failing block hold new objects and later ones keep what they
            // held before.
            int offset = 0;
            GeneralNfcHeader = new GeneralNFCHeader();
            // Slices use each block's static Size, so each offset is the sum of the sizes of the
            // blocks before it, whatever they parsed.
            if (!GeneralNfcHeader.TryLoad(readedBytes.Slice(offset, GeneralNFCHeader.Size), out error))
            {
                return false;
            }
            offset += GeneralNFCHeader.Size;

            DeviceInfoNfcHeader = new DeviceInfoNFCHeader();
            if (!DeviceInfoNfcHeader.TryLoad(readedBytes.Slice(offset, DeviceInfoNFCHeader.Size), out error))
            {
                return false;
            }
            offset += DeviceInfoNFCHeader.Size;

            OEMInfoHeader = new OEMInfoNFCHeader();
            if (!OEMInfoHeader.TryLoad(readedBytes.Slice(offset, OEMInfoNFCHeader.Size), out error))
            {
                return false;
            }
            offset += OEMInfoNFCHeader.Size;

            StoneNfcHeader = new StoneNFCHeader();
            if (!StoneNfcHeader.TryLoad(readedBytes.Slice(offset, StoneNFCHeader.Size), out error))
            {
                return false;
            }
            offset += StoneNFCHeader.Size;

            // When Version is 1 or less, ApplicationNfcHeader is not touched.
            if (GeneralNfcHeader.Version > 1)
            {
                ApplicationNfcHeader = new ApplicationNFCHeader();
                if (!ApplicationNfcHeader.TryLoad(readedBytes.Slice(offset, ApplicationNFCHeader.Size), out error))
                {
                    return false;
                }
                offset += ApplicationNFCHeader.Size;
            }

            return true;
        }

        public byte[] GetBytes()
        {
            int offset = 0;
            byte[] tmpByteArray = null;
            // The buffer is sized by the same version test, so each block's GetBytes must return
            // exactly its static Size to fill it without overflow.
            byte[] data = new byte[Size];

            // Add General Header
            tmpByteArray = GeneralNfcHeader.GetBytes();
            Buffer.BlockCopy(tmpByteArray, 0, data, offset, tmpByteArray.Length);
            offset += tmpByteArray.Length;

            // Add Device info Header
            tmpByteArray = DeviceInfoNfcHeader.GetBytes();
            Buffer.BlockCopy(tmpByteArray, 0, data, offset, tmpByteArray.Length);
            offset += tmpByteArray.Length;

            // Add OEM Info Header
            tmpByteArray = OEMInfoHeader.GetBytes();
            Buffer.BlockCopy(tmpByteArray, 0, data, offset, tmpByteArray.Length);
            offset += tmpByteArray.Length;

            // Add Stone Header
            tmpByteArray = StoneNfcHeader.GetBytes();
            Buffer.BlockCopy(tmpByteArray, 0, data, offset, tmpByteArray.Length);
            offset += tmpByteArray.Length;

            // Added post V1 header
            if (GeneralNfcHeader.Version > 1)
            {
                // Add Application Header
                tmpByteArray = ApplicationNfcHeader.GetBytes();
                Buffer.BlockCopy(tmpByteArray, 0, data, offset, tmpByteArray.Length);
                offset += tmpByteArray.Length;
            }

            return data;
        }
    }
}
