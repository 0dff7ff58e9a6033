/*
 * Device families as int codes from 0x00 to 0x09, with NONE as 0 and UNKNOWN as 1.
 */
namespace ObvaVex.Commissioning.Mobile.Services
{
    public enum DeviceType : int
    {
        NONE = 0x00,
        UNKNOWN = 0x01,
        PJ = 0x02,
        ACU = 0x03,
        BCU = 0x04,
        HEOS = 0x05,
        CPCO = 0x06,
        CPCO_WEB_API = 0x07,
        PCO = 0x08,
        PGDX = 0x09
    }
}
