/*
 * Two named modes selecting how a breakdown curve is normalized.
 */
namespace RenriNor.MassFrontier.MSSpectra.Algorithms
{
    public enum BreakDownCurveNormalization
    {
        /// <summary>
        /// Numbering starts at one, so default zero matches no member.
        /// </summary>
        None = 1,
        ToSpectrum = 2
    }
}
