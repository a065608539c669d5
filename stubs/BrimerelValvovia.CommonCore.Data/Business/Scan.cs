// Stand-in for the vendor's scan classes (Scan, CentroidStream, SegmentedScan, ScanStatistics, LabelPeak),
// written from the callers in this repository. A scan holds a profile (segmented) stream and optionally a
// centroid stream; the Preferred* members return the centroid data when PreferCentroids is set and centroid
// data exists, else the profile data. They return the streams' own arrays, so writes reach the scan.
// Adding scans merges their centroid peaks (peaks within the tolerance of ToleranceUnit/MassResolution, else
// 10 ppm, add up) and dividing a scan divides its intensities, which averages scans.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrimerelValvovia.CommonCore.Data.Business
{
    [Serializable]
    public class Scan
    {
        public Scan()
        {
            CentroidScan = new CentroidStream();
            SegmentedScan = new SegmentedScan();
            ScanStatistics = new ScanStatistics();
            ScanType = string.Empty;
        }

        public CentroidStream CentroidScan { get; set; }

        public SegmentedScan SegmentedScan { get; set; }

        public ScanStatistics ScanStatistics { get; set; }

        /// <summary>The profile data; the same object as SegmentedScan.</summary>
        public SegmentedScan SegmentedScanAccess => SegmentedScan;

        public int ScansCombined { get; set; } = 1;

        public string ScanType { get; set; }

        public bool PreferCentroids { get; set; }

        public ToleranceMode ToleranceUnit { get; set; }

        public double MassResolution { get; set; }

        public bool HasCentroidStream => CentroidScan != null && CentroidScan.Length > 0;

        private bool UseCentroids => PreferCentroids && HasCentroidStream;

        public double[] PreferredMasses => UseCentroids ? CentroidScan.Masses : SegmentedScan.Positions;

        public double[] PreferredIntensities => UseCentroids ? CentroidScan.Intensities : SegmentedScan.Intensities;

        public double[] PreferredNoises => UseCentroids ? CentroidScan.Noises : new double[SegmentedScan.Positions.Length];

        public double[] PreferredResolutions => UseCentroids ? CentroidScan.Resolutions : new double[SegmentedScan.Positions.Length];

        public PeakOptions[] PreferredFlags => UseCentroids ? CentroidScan.Flags : SegmentedScan.Flags;

        public double PreferredBasePeakIntensity => MaxAt(PreferredIntensities, PreferredIntensities);

        public double PreferredBasePeakNoise => MaxAt(PreferredIntensities, PreferredNoises);

        public double PreferredBasePeakResolution => MaxAt(PreferredIntensities, PreferredResolutions);

        public Scan DeepClone()
        {
            var clone = (Scan)MemberwiseClone();
            clone.CentroidScan = CentroidScan?.DeepClone();
            clone.SegmentedScan = SegmentedScan?.DeepClone();
            clone.ScanStatistics = (ScanStatistics)ScanStatistics?.Clone();
            return clone;
        }

        public static Scan operator +(Scan first, Scan second)
        {
            var sum = first.DeepClone();
            var a = first.CentroidScan ?? new CentroidStream();
            var b = second.CentroidScan ?? new CentroidStream();
            var peaks = new List<double[]>();
            for (int i = 0; i < a.Length; i++)
                peaks.Add(new[] { a.Masses[i], a.Intensities[i], At(a.Noises, i), At(a.Resolutions, i) });
            for (int i = 0; i < b.Length; i++)
            {
                double mass = b.Masses[i];
                double tolerance = first.ToleranceUnit == ToleranceMode.Amu ? first.MassResolution
                    : first.ToleranceUnit == ToleranceMode.Mmu ? first.MassResolution * 0.001
                    : (first.ToleranceUnit == ToleranceMode.Ppm ? first.MassResolution : 10) * 1e-6 * mass;
                var match = peaks.FirstOrDefault(p => Math.Abs(p[0] - mass) <= tolerance);
                if (match == null)
                    peaks.Add(new[] { mass, b.Intensities[i], At(b.Noises, i), At(b.Resolutions, i) });
                else
                    match[1] += b.Intensities[i];
            }
            peaks.Sort((x, y) => x[0].CompareTo(y[0]));
            sum.CentroidScan = new CentroidStream
            {
                Masses = peaks.Select(p => p[0]).ToArray(),
                Intensities = peaks.Select(p => p[1]).ToArray(),
                Noises = peaks.Select(p => p[2]).ToArray(),
                Resolutions = peaks.Select(p => p[3]).ToArray(),
                Baselines = new double[peaks.Count],
                Charges = new double[peaks.Count],
                Flags = new PeakOptions[peaks.Count],
                Length = peaks.Count,
                ScanNumber = a.ScanNumber
            };
            sum.CentroidScan.RefreshBaseDetails();
            sum.SegmentedScan = sum.CentroidScan.ToSegmentedScan();
            sum.ScansCombined = first.ScansCombined + second.ScansCombined;
            return sum;
        }

        public static Scan operator /(Scan scan, int divisor)
        {
            var result = scan.DeepClone();
            if (result.CentroidScan != null)
            {
                for (int i = 0; i < result.CentroidScan.Intensities.Length; i++)
                    result.CentroidScan.Intensities[i] /= divisor;
                result.CentroidScan.RefreshBaseDetails();
            }
            for (int i = 0; i < result.SegmentedScan.Intensities.Length; i++)
                result.SegmentedScan.Intensities[i] /= divisor;
            return result;
        }

        private static double At(double[] values, int index)
        {
            return values != null && index < values.Length ? values[index] : 0;
        }

        private static double MaxAt(double[] intensities, double[] values)
        {
            int best = -1;
            for (int i = 0; intensities != null && i < intensities.Length; i++)
            {
                if (best < 0 || intensities[i] > intensities[best])
                {
                    best = i;
                }
            }
            return best < 0 || values == null || best >= values.Length ? 0 : values[best];
        }
    }

    [Serializable]
    public class CentroidStream
    {
        public CentroidStream()
        {
            Masses = new double[0];
            Intensities = new double[0];
            Noises = new double[0];
            Resolutions = new double[0];
            Baselines = new double[0];
            Charges = new double[0];
            Flags = new PeakOptions[0];
        }

        public double[] Masses { get; set; }

        public double[] Intensities { get; set; }

        public double[] Noises { get; set; }

        public double[] Resolutions { get; set; }

        public double[] Baselines { get; set; }

        public double[] Charges { get; set; }

        public PeakOptions[] Flags { get; set; }

        public int Length { get; set; }

        public int ScanNumber { get; set; }

        private LabelPeak[] labelPeaks = new LabelPeak[0];

        public double BasePeakMass { get; private set; }

        public double BasePeakIntensity { get; private set; }

        public void SetLabelPeaks(LabelPeak[] labelPeaks)
        {
            this.labelPeaks = labelPeaks ?? new LabelPeak[0];
        }

        /// <summary>Finds the base peak among the label peaks, or among the masses when no label peak is set.</summary>
        public void RefreshBaseDetails()
        {
            BasePeakMass = BasePeakIntensity = 0;
            if (labelPeaks.Length > 0)
            {
                foreach (var peak in labelPeaks.Where(p => p != null && p.Intensity > BasePeakIntensity))
                {
                    BasePeakMass = peak.Mass;
                    BasePeakIntensity = peak.Intensity;
                }
                return;
            }
            for (int i = 0; i < Length && i < Intensities.Length; i++)
            {
                if (Intensities[i] > BasePeakIntensity)
                {
                    BasePeakMass = Masses[i];
                    BasePeakIntensity = Intensities[i];
                }
            }
        }

        internal CentroidStream DeepClone()
        {
            var clone = (CentroidStream)MemberwiseClone();
            clone.Masses = (double[])Masses?.Clone();
            clone.Intensities = (double[])Intensities?.Clone();
            clone.Noises = (double[])Noises?.Clone();
            clone.Resolutions = (double[])Resolutions?.Clone();
            clone.Baselines = (double[])Baselines?.Clone();
            clone.Charges = (double[])Charges?.Clone();
            clone.Flags = (PeakOptions[])Flags?.Clone();
            return clone;
        }

        /// <summary>The centroids as a one-segment profile stream (copies of the arrays).</summary>
        public SegmentedScan ToSegmentedScan()
        {
            return new SegmentedScan
            {
                Positions = Masses.Take(Length).ToArray(),
                Intensities = Intensities.Take(Length).ToArray(),
                Flags = Flags.Length >= Length ? Flags.Take(Length).ToArray() : new PeakOptions[Length],
                SegmentLengths = new[] { Length },
                MassRanges = new[] { new Range(Length > 0 ? Masses.Take(Length).Min() : 0, Length > 0 ? Masses.Take(Length).Max() : 0) },
                ScanNumber = ScanNumber
            };
        }
    }

    [Serializable]
    public class SegmentedScan
    {
        public SegmentedScan()
        {
            Positions = new double[0];
            Intensities = new double[0];
            Flags = new PeakOptions[0];
            SegmentLengths = new int[0];
            MassRanges = new Range[0];
        }

        public double[] Positions { get; set; }

        public double[] Intensities { get; set; }

        public PeakOptions[] Flags { get; set; }

        public int[] SegmentLengths { get; set; }

        public Range[] MassRanges { get; set; }

        public int SegmentCount => SegmentLengths.Length;

        public int ScanNumber { get; set; }

        public int IndexOfSegmentStart(int segment)
        {
            return SegmentLengths.Take(segment).Sum();
        }

        internal SegmentedScan DeepClone()
        {
            var clone = (SegmentedScan)MemberwiseClone();
            clone.Positions = (double[])Positions.Clone();
            clone.Intensities = (double[])Intensities.Clone();
            clone.Flags = (PeakOptions[])Flags.Clone();
            clone.SegmentLengths = (int[])SegmentLengths.Clone();
            clone.MassRanges = (Range[])MassRanges.Clone();
            return clone;
        }
    }

    [Serializable]
    public class ScanStatistics : ICloneable
    {
        public ScanStatistics()
        {
            ScanType = string.Empty;
        }

        public int ScanNumber { get; set; }

        public double StartTime { get; set; }

        public double LowMass { get; set; }

        public double HighMass { get; set; }

        public double TIC { get; set; }

        public int PacketCount { get; set; }

        public double BasePeakMass { get; set; }

        public double BasePeakIntensity { get; set; }

        public bool IsCentroidScan { get; set; }

        public string ScanType { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class LabelPeak
    {
        public double Mass { get; set; }

        public double Intensity { get; set; }
    }
}
