namespace RenriNor.MassFrontier.Search.Spectra
{
    /// <summary>
    /// Scorer chosen by SpectraSimilarity.Similarity.
    /// </summary>
    public enum SpectraCompareType
    {
        RenriNor,
        NIST,
        WDist
    }
}
