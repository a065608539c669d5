/*
 * Declares bit flags for marking a peak, each a distinct power of two so several combine in one
 * value.
 */
using System;

namespace RenriNor.MassFrontier.MSSpectra
{
    [Flags]
    public enum PeakFlag
    {
        None = 0,
        ExplainedPeak = 1,
        BasePeak = 2,
        MassShiftedPeak = 4,
        IsotopicPeak = 8,
        UnexplainedPeak = 16,
        NeutralLossPeak = 32,
        Mark1 = 64,
        Mark2 = 128,
        Mark3 = 256,
        MSnAdductPeak = 512,
    }
}
