// Stand-in for the vendor's chromatogram reader (BrimerelValvovia.CommonCore.PeakDetect.ChromatogramReader),
// written from the callers in this repository: it builds a TIC, base-peak or mass-range trace over the scans
// it is given, taking the scans whose filter text contains the settings' filter.
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;

namespace BrimerelValvovia.CommonCore.PeakDetect
{
    /// <summary>Builds a chromatogram over the scans it was given, as the settings ask.</summary>
    public class ChromatogramReader
    {
        private readonly IEnumerable<Scan> scans;
        private readonly PeakChromatogramSettings settings;

        public ChromatogramReader(IEnumerable<Scan> scans, PeakChromatogramSettings settings)
        {
            this.scans = scans;
            this.settings = settings;
        }

        public Signal ReadData(double startTime, double endTime, bool refresh = true)
        {
            var signal = new Signal();
            foreach (var scan in scans)
            {
                var time = scan.ScanStatistics.StartTime;
                if (time < startTime || time > endTime || !PeakChromatogramSettings.Matches(scan.ScanType, settings.Filter))
                {
                    continue;
                }
                signal.Times.Add(time);
                signal.Intensities.Add(Intensity(scan));
                signal.Scans.Add(scan.ScanStatistics.ScanNumber);
            }
            return signal;
        }

        private double Intensity(Scan scan)
        {
            var masses = scan.PreferredMasses;
            var intensities = scan.PreferredIntensities;
            switch (settings.ChroSettings.Trace)
            {
                case TraceType.BasePeak:
                    return intensities.Length == 0 ? 0 : intensities.Max();
                case TraceType.MassRange:
                    double sum = 0;
                    for (int r = 0; r < settings.ChroSettings.MassRangeCount; r++)
                    {
                        var range = settings.ChroSettings.GetMassRange(r);
                        for (int i = 0; range != null && i < masses.Length; i++)
                        {
                            if (masses[i] >= range.Low && masses[i] <= range.High)
                            {
                                sum += intensities[i];
                            }
                        }
                    }
                    return sum;
                default:
                    return intensities.Sum();
            }
        }
    }
}
