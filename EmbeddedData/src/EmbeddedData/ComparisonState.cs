namespace EmbeddedData
{
    /// <summary>
    /// Per-comparison state handed to a scorer: peak and weight arrays, and optional mass ranges
    /// (start, end, weight) that scale the peaks inside them.
    /// </summary>
    internal struct ComparisonState
    {
        public int Version;
        public double[] UnknownPeaks;
        public double[] LibraryPeaks;
        public double[] MatchedPeaks;
        public double[] UnknownWeights;
        public double[] LibraryWeights;
        public double[] MassRangeStarts;
        public double[] MassRangeEnds;
        public double[] MassRangeWeights;
    }
}
