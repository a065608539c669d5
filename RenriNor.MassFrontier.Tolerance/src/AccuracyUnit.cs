/*
 * Defines byte-sized mass accuracy units, with Unknown as the last value.
 */
namespace RenriNor.MassFrontier.Tolerance
{
    public enum AccuracyUnit : byte
    {
        Unit = 0,
        AMU = 1,
        MMU = 2,
        ResPower = 3,
        PPM = 4,
        Unknown = 5,
    }
}
