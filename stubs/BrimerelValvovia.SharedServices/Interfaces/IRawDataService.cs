// Stand-in for the vendor's raw-data service interface (BrimerelValvovia.SharedServices.Interfaces), written
// from the callers in this repository.
using System;
using System.Collections.Generic;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.FilterEnums;
using BrimerelValvovia.CommonCore.PeakDetect;

namespace BrimerelValvovia.SharedServices.Interfaces
{
    public interface IRawDataService
    {
        string Filename { get; }

        double StartTime { get; }

        double EndTime { get; }

        DateTime CreationDate { get; }

        string SelectedInstrument { get; }

        /// <summary>Per-peak mass accuracies of the last scan read (none are stored in the text format).</summary>
        List<double> Accuracy { get; }

        /// <summary>The distinct filter texts of the file, in scan order.</summary>
        List<string> AutoFilters { get; }

        /// <summary>Collision energy of the first reaction of the last scan definition read.</summary>
        double CollisionEnergy { get; }

        string SteppedCollisionEnergies { get; }

        bool OpenFile(string fileName);

        void CloseFile();

        string GetInstrumentName();

        Scan GetScanAtScanNumber(int scanNumber);

        Scan GetScanAtRetentionTime(double retentionTime);

        ScanDefinition GetScanDefinitionAtScanNumber(int scanNumber);

        double GetPrecursorMass(double retentionTime);

        double RetentionTimeFromScanNumber(int scanNumber);

        int ScanNumberFromRetentionTime(double retentionTime);

        string GetFragmentationMode(int scanNumber);

        string GetIonizationMode(int scanNumber);

        string GetMassAnalyzer(int scanNumber);

        MassAnalyzerType GetMassAnalyzerType(int scanNumber);

        Scan GetAverageSpectrum(int firstScanNumber, int lastScanNumber, string filter);

        FilteredScans GetFilteredScans(string filter);

        ChromatogramReader GetChromatogramReader(PeakChromatogramSettings settings);
    }
}
