namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    /// <summary>
    /// Distances from a peak's mass to the left and right edges of its window.
    /// </summary>
    public struct AccuracyRange
    {
        public AccuracyRange(double left, double right)
        {
            Left = left;
            Right = right;
        }

        public double Left { get; private set; }
        public double Right { get; private set; }
    }
}
