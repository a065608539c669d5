/*
 * Defines a second accuracy unit set and resolution kinds. Its numbers differ from AccuracyUnit's
 * (AMU is 2 here, 1 there), so a direct cast changes the unit.
 */
namespace RenriNor.MassFrontier.Tolerance
{
    public enum AccuracyUnit50
    {
        MMU = 0,
        PPM = 1,
        AMU = 2,
        Unit = 3,
        DIG = 4
    }

    public enum ResolutionType50
    {
        UnitResolution = 0,
        ResolvingPower = 1,
        MassResolution = 2
    }
}
