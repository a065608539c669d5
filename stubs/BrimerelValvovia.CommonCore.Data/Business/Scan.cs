// Stand-in for the vendor's scan classes (Scan, CentroidStream, SegmentedScan, ScanStatistics, LabelPeak),
// written from the callers in this repository. A scan holds a profile (segmented) stream and optionally a
// centroid stream; the Preferred* members return the centroid data when PreferCentroids is set and centroid
// data exists, else the profile data. They return the streams' own arrays, so writes reach the scan.
using System.Linq;

namespace BrimerelValvovia.CommonCore.Data.Business
{
    public class Scan
    {
        public Scan()
        {
            SegmentedScan = new SegmentedScan();
            ScanStatistics = new ScanStatistics();
            ScanType = string.Empty;
        }

        public CentroidStream CentroidScan { get; set; }

        public SegmentedScan SegmentedScan { get; set; }

        public ScanStatistics ScanStatistics { get; set; }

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

        public double PreferredBasePeakMass => MaxAt(PreferredIntensities, PreferredMasses);

        public double PreferredBasePeakNoise => MaxAt(PreferredIntensities, PreferredNoises);

        public double PreferredBasePeakResolution => MaxAt(PreferredIntensities, PreferredResolutions);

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

    public class CentroidStream
    {
        public CentroidStream()
        {
            Masses = new double[0];
            Intensities = new double[0];
            Noises = new double[0];
            Resolutions = new double[0];
            Flags = new PeakOptions[0];
        }

        public double[] Masses { get; set; }

        public double[] Intensities { get; set; }

        public double[] Noises { get; set; }

        public double[] Resolutions { get; set; }

        public PeakOptions[] Flags { get; set; }

        public int Length { get; set; }

        public int ScanNumber { get; set; }

        /// <summary>The centroids as a one-segment profile stream (copies of the arrays).</summary>
        public SegmentedScan ToSegmentedScan()
        {
            return new SegmentedScan
            {
                Positions = Masses.Take(Length).ToArray(),
                Intensities = Intensities.Take(Length).ToArray(),
                Flags = Flags.Length >= Length ? Flags.Take(Length).ToArray() : new PeakOptions[Length],
                SegmentLengths = new[] { Length },
                ScanNumber = ScanNumber
            };
        }
    }

    public class SegmentedScan
    {
        public SegmentedScan()
        {
            Positions = new double[0];
            Intensities = new double[0];
            Flags = new PeakOptions[0];
            SegmentLengths = new int[0];
        }

        public double[] Positions { get; set; }

        public double[] Intensities { get; set; }

        public PeakOptions[] Flags { get; set; }

        public int[] SegmentLengths { get; set; }

        public int SegmentCount => SegmentLengths.Length;

        public int PositionCount => Positions.Length;

        public int ScanNumber { get; set; }

        public int IndexOfSegmentStart(int segment)
        {
            return SegmentLengths.Take(segment).Sum();
        }
    }

    public class ScanStatistics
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

        public double BasePeakMass { get; set; }

        public double BasePeakIntensity { get; set; }

        public bool IsCentroidScan { get; set; }

        public string ScanType { get; set; }
    }

    public class LabelPeak
    {
        public double Mass { get; set; }

        public double Intensity { get; set; }

        public double Resolution { get; set; }

        public double Noise { get; set; }

        public double Charge { get; set; }

        public PeakOptions Flag { get; set; }
    }
}
