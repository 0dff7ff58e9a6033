/// <summary>
/// Extension methods on Endianness: IsBigEndian is true for BigEndian or BigEndianSwap, and
/// IsSwapped is true whenever the underlying numeric value is odd.
/// </summary>
internal static class EnumExtensions
{
    public static bool IsBigEndian(this ObvaVex.Targeting.Endianness endianness)
    {
        return endianness is ObvaVex.Targeting.Endianness.BigEndian or ObvaVex.Targeting.Endianness.BigEndianSwap;
    }

    public static bool IsSwapped(this ObvaVex.Targeting.Endianness endianness)
    {
        return ((uint)endianness % 2) != 0;
    }
}
