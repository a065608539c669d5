// Stand-in for the vendor's raw-data service. It reads the plain-text raw format of the RawFileReader
// stand-in through RawFileReaderAdapter.FileFactory and answers from those scans. Scans are handed out as
// copies, so callers may change them.
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.CommonCore.PeakDetect;
using BrimerelValvovia.CommonCore.RawFileReader;
using BrimerelValvovia.SharedServices.Interfaces;

namespace BrimerelValvovia.SharedServices.Services
{
    public class RawDataService : IRawDataService
    {
        private static readonly Dictionary<IonizationModeType, string> IonizationNames = new Dictionary<IonizationModeType, string>
        {
            { IonizationModeType.ChemicalIonization, "CI" }, { IonizationModeType.ElectroSpray, "ESI" },
            { IonizationModeType.AtmosphericPressureChemicalIonization, "APCI" }, { IonizationModeType.NanoSpray, "NSI" }
        };

        private static readonly Dictionary<ActivationType, string> ActivationNames = new Dictionary<ActivationType, string>
        {
            { ActivationType.CollisionInducedDissociation, "CID" }, { ActivationType.MultiPhotonDissociation, "MPD" },
            { ActivationType.ElectronCaptureDissociation, "ECD" }, { ActivationType.ElectronTransferDissociation, "ETD" },
            { ActivationType.HigherEnergyCollisionalDissociation, "HCD" }, { ActivationType.UltraVioletPhotoDissociation, "UVPD" }
        };

        private RawFileReaderAdapter file;

        public RawDataService()
        {
            Accuracy = new List<double>();
            SteppedCollisionEnergies = string.Empty;
        }

        public string Filename => file?.FileName ?? string.Empty;

        public double StartTime => Scans.Select(s => s.ScanStatistics.StartTime).DefaultIfEmpty().Min();

        public double EndTime => Scans.Select(s => s.ScanStatistics.StartTime).DefaultIfEmpty().Max();

        public DateTime CreationDate => file?.CreationDate ?? DateTime.MinValue;

        public string SelectedInstrument => file?.InstrumentName;

        public List<double> Accuracy { get; private set; }

        public List<string> AutoFilters => Scans.Select(s => s.ScanType).Distinct().ToList();

        public double CollisionEnergy { get; private set; }

        public string SteppedCollisionEnergies { get; private set; }

        private IEnumerable<Scan> Scans => file?.Scans ?? Enumerable.Empty<Scan>();

        /// <summary>False when the file is missing or unreadable; the service then holds no scans.</summary>
        public bool OpenFile(string fileName)
        {
            file = (RawFileReaderAdapter)RawFileReaderAdapter.FileFactory(fileName);
            return !file.IsError;
        }

        public void CloseFile()
        {
            file = null;
        }

        public string GetInstrumentName()
        {
            return file?.InstrumentName;
        }

        public Scan GetScanAtScanNumber(int scanNumber)
        {
            return Copy(Scans.FirstOrDefault(s => s.ScanStatistics.ScanNumber == scanNumber));
        }

        /// <summary>The scan whose start time is closest to the given time.</summary>
        public Scan GetScanAtRetentionTime(double retentionTime)
        {
            return Copy(Closest(retentionTime));
        }

        public ScanDefinition GetScanDefinitionAtScanNumber(int scanNumber)
        {
            var definition = ScanDefinition.FromString(Scans.FirstOrDefault(s => s.ScanStatistics.ScanNumber == scanNumber)?.ScanType);
            CollisionEnergy = definition.Precursors.Count > 0 ? definition.Precursors[0].ActivationEnergy : 0;
            return definition;
        }

        /// <summary>The first precursor mass in the filter of the scan nearest to the time, or 0 for a scan without one.</summary>
        public double GetPrecursorMass(double retentionTime)
        {
            var definition = ScanDefinition.FromString(Closest(retentionTime)?.ScanType);
            return definition.Precursors.Count > 0 ? definition.Precursors[0].Mass : 0;
        }

        public double RetentionTimeFromScanNumber(int scanNumber)
        {
            return Scans.FirstOrDefault(s => s.ScanStatistics.ScanNumber == scanNumber)?.ScanStatistics.StartTime ?? 0;
        }

        public int ScanNumberFromRetentionTime(double retentionTime)
        {
            return Closest(retentionTime)?.ScanStatistics.ScanNumber ?? 0;
        }

        public string GetFragmentationMode(int scanNumber)
        {
            var definition = GetScanDefinitionAtScanNumber(scanNumber);
            return definition.Precursors.Count > 0 && ActivationNames.TryGetValue(definition.Precursors[0].ActivationType, out var name) ? name : string.Empty;
        }

        public string GetIonizationMode(int scanNumber)
        {
            return IonizationNames.TryGetValue(GetScanDefinitionAtScanNumber(scanNumber).IonizationMode, out var name) ? name : string.Empty;
        }

        public string GetMassAnalyzer(int scanNumber)
        {
            var analyzer = GetMassAnalyzerType(scanNumber);
            return analyzer == MassAnalyzerType.Any ? string.Empty : analyzer.ToString().Replace("MassAnalyzer", string.Empty);
        }

        public MassAnalyzerType GetMassAnalyzerType(int scanNumber)
        {
            return GetScanDefinitionAtScanNumber(scanNumber).MassAnalyzer;
        }

        /// <summary>The mean of the scans from first to last whose filter contains the given filter; null when none does.</summary>
        public Scan GetAverageSpectrum(int firstScanNumber, int lastScanNumber, string filter)
        {
            var scans = Scans.Where(s => s.ScanStatistics.ScanNumber >= firstScanNumber && s.ScanStatistics.ScanNumber <= lastScanNumber
                                         && PeakChromatogramSettings.Matches(s.ScanType, filter)).ToList();
            if (scans.Count == 0)
            {
                return null;
            }
            var sum = scans.Skip(1).Aggregate(Copy(scans[0]), (total, scan) => total + scan);
            return sum / scans.Count;
        }

        public FilteredScans GetFilteredScans(string filter)
        {
            return new FilteredScans(Scans.Where(s => PeakChromatogramSettings.Matches(s.ScanType, filter)).Select(s => s.ScanStatistics.ScanNumber));
        }

        public ChromatogramReader GetChromatogramReader(PeakChromatogramSettings settings)
        {
            return file == null ? null : new ChromatogramReader(Scans, settings);
        }

        private Scan Closest(double retentionTime)
        {
            return Scans.OrderBy(s => Math.Abs(s.ScanStatistics.StartTime - retentionTime)).FirstOrDefault();
        }

        private Scan Copy(Scan scan)
        {
            Accuracy = new List<double>();
            return scan?.DeepClone();
        }
    }
}
