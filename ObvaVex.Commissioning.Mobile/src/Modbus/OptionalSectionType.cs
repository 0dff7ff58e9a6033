/*
 * Optional section kinds as codes 0x00 to 0x07, with NONE as 0x00 and each later version or family
 * numbered upward.
 */
namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Type of the Optional section
    /// </summary>
    public enum OptionalSectionType
    {
        NONE = 0x00,
        v2_Legacy_PJ_Boot = 0x01,
        v2_Legacy_PJ_Firmware = 0x02,
        v3_Standard = 0x03,
        v3_Applica = 0x04,
        v3_ACU_BCU = 0x05,
        v3_cpCO = 0x06,
        v3_pCO = 0x07
    }
}
