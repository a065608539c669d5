// Stand-in for the vendor's raw-file reader (RawFileReaderAdapter). The vendor's binary raw format cannot be
// read here, so this reads a plain-text file of scans instead:
//   # comment                      lines starting with '#' and blank lines are skipped
//   Instrument <name>              optional, before the first scan
//   Scan <number>                  starts a scan
//   RT <minutes>                   retention time of the scan
//   Filter <filter text>           e.g. FTMS + c ESI d Full ms2 445.12@hcd35.00 [100.00-500.00]
//   <mass> <intensity>             one peak per line, masses ascending ('.' as decimal point)
// A filter with "p" marks profile points (the centroids are then the local maxima); otherwise the pairs are
// centroids. Scans are read with PreferCentroids set; a caller clears it to get the profile points.
// FileFactory never throws: a missing or unreadable file gives an object with IsError and FileError set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.CommonCore.Data.Interfaces;

namespace BrimerelValvovia.CommonCore.RawFileReader
{
    public class RawFileReaderAdapter : IRawDataExtended
    {
        private RawFileReaderAdapter(string fileName)
        {
            FileName = fileName;
            Scans = new List<Scan>();
            InstrumentName = string.Empty;
        }

        public string FileName { get; }

        public bool IsError => FileError != null;

        public string FileError { get; private set; }

        public string InstrumentName { get; private set; }

        public DateTime CreationDate { get; private set; }

        /// <summary>The scans in file order; callers should copy a scan before changing it.</summary>
        public List<Scan> Scans { get; }

        public static IRawDataExtended FileFactory(string fileName)
        {
            var file = new RawFileReaderAdapter(fileName);
            try
            {
                file.Read();
            }
            catch (Exception e)
            {
                file.Scans.Clear();
                file.FileError = e.Message;
            }
            return file;
        }

        public IScanFilter GetFilterFromString(string filter)
        {
            return ScanDefinition.FromString(filter);
        }

        private void Read()
        {
            if (!File.Exists(FileName))
            {
                FileError = "Raw file not found: " + FileName;
                return;
            }
            CreationDate = File.GetLastWriteTime(FileName);
            Scan scan = null;
            var masses = new List<double>();
            var intensities = new List<double>();
            int lineNumber = 0;
            foreach (var rawLine in File.ReadLines(FileName))
            {
                lineNumber++;
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var parts = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                var key = parts[0].ToLowerInvariant();
                var value = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                if (key == "instrument")
                    InstrumentName = value;
                else if (key == "scan")
                {
                    Finish(scan, masses, intensities);
                    scan = new Scan();
                    scan.ScanStatistics.ScanNumber = int.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (scan == null)
                    throw new InvalidDataException($"{FileName}({lineNumber}): 'Scan <number>' expected");
                else if (key == "rt")
                    scan.ScanStatistics.StartTime = double.Parse(value, CultureInfo.InvariantCulture);
                else if (key == "filter")
                    scan.ScanType = scan.ScanStatistics.ScanType = value;
                else
                {
                    var pair = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (pair.Length != 2 || !double.TryParse(pair[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var mass)
                        || !double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var intensity))
                        throw new InvalidDataException($"{FileName}({lineNumber}): '<mass> <intensity>' expected");
                    masses.Add(mass);
                    intensities.Add(intensity);
                }
            }
            Finish(scan, masses, intensities);
        }

        private void Finish(Scan scan, List<double> masses, List<double> intensities)
        {
            if (scan == null)
                return;
            var definition = ScanDefinition.FromString(scan.ScanType);
            bool profile = definition.ScanData == ScanDataType.Profile;
            var centroidIndexes = Enumerable.Range(0, masses.Count)
                .Where(i => !profile || ((i == 0 || intensities[i] > intensities[i - 1]) && (i == masses.Count - 1 || intensities[i] >= intensities[i + 1]) && intensities[i] > 0))
                .ToArray();
            scan.CentroidScan = new CentroidStream
            {
                Masses = centroidIndexes.Select(i => masses[i]).ToArray(),
                Intensities = centroidIndexes.Select(i => intensities[i]).ToArray(),
                Noises = new double[centroidIndexes.Length],
                Resolutions = new double[centroidIndexes.Length],
                Baselines = new double[centroidIndexes.Length],
                Charges = new double[centroidIndexes.Length],
                Flags = new PeakOptions[centroidIndexes.Length],
                Length = centroidIndexes.Length,
                ScanNumber = scan.ScanStatistics.ScanNumber
            };
            scan.CentroidScan.RefreshBaseDetails();
            scan.SegmentedScan = scan.CentroidScan.ToSegmentedScan();
            if (profile)
            {
                scan.SegmentedScan.Positions = masses.ToArray();
                scan.SegmentedScan.Intensities = intensities.ToArray();
                scan.SegmentedScan.Flags = new PeakOptions[masses.Count];
                scan.SegmentedScan.SegmentLengths = new[] { masses.Count };
            }
            if (definition.Ranges.Length > 0)
                scan.SegmentedScan.MassRanges = definition.Ranges;
            scan.PreferCentroids = true;
            var stats = scan.ScanStatistics;
            stats.IsCentroidScan = !profile;
            stats.PacketCount = masses.Count;
            stats.TIC = intensities.Sum();
            stats.BasePeakMass = scan.CentroidScan.BasePeakMass;
            stats.BasePeakIntensity = scan.CentroidScan.BasePeakIntensity;
            stats.LowMass = definition.Ranges.Length > 0 ? definition.Ranges[0].Low : masses.DefaultIfEmpty().Min();
            stats.HighMass = definition.Ranges.Length > 0 ? definition.Ranges[0].High : masses.DefaultIfEmpty().Max();
            Scans.Add(scan);
            masses.Clear();
            intensities.Clear();
        }
    }
}
