namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    /// <summary>
    /// Holds the peak index being looked for, with a predicate that matches it.
    /// </summary>
    internal class IndexMatcher
    {
        internal int TargetIndex;

        internal bool Matches(int index)
        {
            return index == TargetIndex;
        }
    }
}
