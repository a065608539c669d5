namespace RenriNor.MassFrontier.Tolerance
{
    /// <summary>
    /// Stored digit count of the minimal isotopic peak height; the value is the number of digits.
    /// </summary>
    public enum IsotopicPeakHeightMemoryPrecision
    {
    }
}
