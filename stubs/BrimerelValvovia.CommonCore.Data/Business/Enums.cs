// Stand-in for the vendor's basic data enumerations and small value types (BrimerelValvovia.CommonCore.Data.Business),
// written from the callers in this repository.
using System;

namespace BrimerelValvovia.CommonCore.Data.Business
{
    public enum ToleranceMode { None, Amu, Mmu, Ppm }

    public enum Polarity { Negative, Positive, Any }

    public enum Device { MS }

    public enum TraceType { TIC, BasePeak, MassRange }

    [Flags]
    public enum PeakOptions { None = 0 }

    /// <summary>A mass tolerance value and the unit it is given in.</summary>
    public class MassTolerance
    {
        public double Value { get; set; }

        public ToleranceMode Mode { get; set; }

    }

    public class Range
    {
        public Range()
        {
        }

        public Range(double low, double high)
        {
            Low = low;
            High = high;
        }

        public double Low { get; set; }

        public double High { get; set; }
    }
}
