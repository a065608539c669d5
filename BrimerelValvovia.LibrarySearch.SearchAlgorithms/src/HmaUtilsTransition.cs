using System;
using System.Data.SQLite;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.Data.Interfaces;
using BrimerelValvovia.CommonCore.Data;
using BrimerelValvovia.CommonCore.Data.FilterEnums;

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    /// <summary>
    /// maintenance record.
    /// </summary>
    [Serializable()]
    public class HmaDataBaseMaintenanceRecord
    {
        /// <summary>
        /// Date of maintenance
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Required description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// optiona number of compounds modified
        /// </summary>
        public int? NoofCompoundsModified { get; set; }
    }

    /// <summary>
    /// constants
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// constant
        /// </summary>
        public const int SizeOfPeakArray = 10;
        /// <summary>
        /// constant
        /// </summary>
        public const int NumberOfSearchKeys = 9;
        /// <summary>
        /// constant
        /// </summary>
        public const int MaxNumberOfRecordsToKeep = 100000;
        /// <summary>
        /// constant
        /// </summary>
        public const int MaxNumberOfMaintenanceRecordsToKeep = 100000;
    }

    /// <summary>
    /// This structure encapsulates data to header of a 
    /// spectrum.
    /// </summary>
    [Serializable()]
    public struct HmaSpectrumHeader
    {
        #region Constructor
        /// <summary>
        /// Constructor for Header Struct
        /// </summary>
        /// <param name="operatorName">name of operator</param>
        public HmaSpectrumHeader(string operatorName)
        {
            // Every field must be assigned before this struct constructor returns. Adding a field
            // means adding its default here as well.
            ScanNumber = 0;
            IntensityThreshold = 0;
            MaxIntensity = 0;
            NumberOfMassZPeaks = 0;
            Comment = string.Empty;
            Class = string.Empty;
            // Polarity defaults to "+", so a header built with this constructor always prints
            // "POLARITY| +" until it is changed.
            Polarity = "+";
            MolecularWeight = 0.0;
            // Arrays start empty rather than null, so code that reads Length or loops over them
            // needs no null check until a caller assigns null.
            PpdBaseLineCorrection = new double[0];
            MassResolution = 0.0;
            BasePeakResolution = 0.0;
            BasePeakNoise = 0.0;
            // The default mass range runs from LowMass 100 to HighMass 1000. Callers that keep the
            // defaults get this window rather than an empty range.
            HighMass = 1000.0;
            LowMass = 100.0;
            InstrumentType = string.Empty;
            DataType = string.Empty;
            PeptideChargeStateOfPrecursor = 0;
            MassOfPeptide = 0.0;
            OriginalFileNameUri = string.Empty;
            IonizationMode = string.Empty;
            IonMode = string.Empty;
            CollisionGas = string.Empty;
            Pressure = 0.0;
            IonizationEnergy = 0.0;
            SourceName = string.Empty;
            Species = string.Empty;
            ExperimentType = string.Empty;
            SpectrumType = string.Empty;
            Column = string.Empty;
            MobilePhase = string.Empty;
            Gradient = string.Empty;
            Temperature = string.Empty;
            ReagentGas = string.Empty;
            OperatorName = operatorName;
            DateAndTime = string.Empty;
            AdductNames = new string[0];
            AdductFormula = new string[0];
            RtAdjustUsing = string.Empty;
            MiscData = string.Empty;
            AdductMass = new double[0];
            // An RtWindow of -1 marks that no retention-time window has been set, since a real
            // window width is not negative.
            RtWindow = -1;
            AdductGainLoss = new bool[0];
            RtReference = false;
            TagSelect = false;
            Select = false;
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// This method constructs and returns the header string.
        /// </summary>
        /// <returns>Entire header string</returns>
        public string ConstructHeaderString()
        {
            // Each entry is written as "\r\nKEY| value". The output begins with a blank line break
            // and ends with one, so headers can be placed one after another without extra
            // separators.
            var hString = "\r\nSCAN| " +
                          ScanNumber + "\r\nINTENSITY-THRES| " +
                          IntensityThreshold + "\r\nMAX-INTENSITY| " +
                          MaxIntensity + "\r\nNUM-PEAKS| " + NumberOfMassZPeaks +
                          "\r\nCOMMENT| " + Comment + "\r\nCLASS| " +
                          Class + "\r\nPOLARITY| " + Polarity + "\r\nMW| " +
                          MolecularWeight + "\r\nINSTR-TYPE| " + InstrumentType +
                          "\r\nDATA-TYPE| " + DataType + 
                          "\r\nPEPTIDE-CHARGE| " + PeptideChargeStateOfPrecursor +
                          "\r\nPEPTIDE-MASS| " + MassOfPeptide + "\r\nURI| " +
                          OriginalFileNameUri + "\r\nIONIZATION-MODE| " + IonizationMode +
                          "\r\nION-MODE| " + IonMode + "\r\nCOLLISION-GAS| " +
                          CollisionGas + "\r\nGAS-PRESSURE| " + Pressure +
                          "\r\nIONIZATION-ENERGY| " + IonizationEnergy +
                          "\r\nSOURCE-NAME| " + SourceName + "\r\nSPECIES| " +
                          Species + "\r\nEXPR-TYPE| " + ExperimentType +
                          "\r\nSPECTRUM-TYPE| " + SpectrumType +
                          "\r\nCOLUMN-LENGTH| " + Column + "\r\nMOBILE-PHASE| " +
                          MobilePhase + "\r\nGRADIENT| " + Gradient +
                          "\r\nTEMPERATURE-C| " + Temperature + "\r\nOPERATOR| " +
                          OperatorName + "\r\nDATETIME| " + DateAndTime + "\r\n";

            return hString;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Property to expose Scan Number
        /// </summary>
        public int ScanNumber;
        /// <summary>
        /// The property to expose intensity threshold
        /// </summary>
        public double IntensityThreshold;
        /// <summary>
        /// Property to expose Max intensity
        /// </summary>
        public double MaxIntensity;
        /// <summary>
        /// Property to expose NUmber of mass/Z peaks
        /// </summary>
        public int NumberOfMassZPeaks;
        /// <summary>
        ///  Property to expose comment
        /// </summary>
        public string Comment;

        /// <summary>
        /// Property to expose class 
        /// </summary>
        public string Class;
        
        /// <summary>
        /// Property to expose polarity
        /// </summary>
        public string Polarity;
        
        /// <summary>
        /// Property to expose molecular weight
        /// </summary>
        public double MolecularWeight;

        /// <summary>
        /// Property to expose PodPeaked baseline
        /// </summary>  
        public double[] PpdBaseLineCorrection;

        /// <summary>
        /// Property to expose mass resolution
        /// </summary> 
        public double MassResolution;

        /// <summary>
        /// Property to expose Basepeakresolution
        /// </summary>    
        public double BasePeakResolution;

        /// <summary>
        /// Property to expose basepeak noise
        /// </summary>   
        public double BasePeakNoise;

        /// <summary>
        /// Property to expose high mass
        /// </summary>   
        public double HighMass;

        /// <summary>
        /// Property to expose low mass
        /// </summary>   
        public double LowMass;

        /// <summary>
        /// Property to expose Instrument type
        /// </summary>   
        public string InstrumentType;
        /// <summary>
        /// Property to expose data type
        /// </summary>   
        public string DataType;

        /// <summary>
        /// Property to expose Peptide charge state
        /// </summary>   
        public int PeptideChargeStateOfPrecursor;

        /// <summary>
        /// Property to expose Peptide mass
        /// </summary>   
        public double MassOfPeptide;

        /// <summary>
        /// Property to expose file name for a particular spectrum.
        /// Since individual spectrum are stored as a record with original file name,
        /// the URI() is the key used in DB.
        /// FileName to Spectrum is a one to many relation.
        /// </summary>   
        public string OriginalFileNameUri;
        /// <summary>
        /// Property to expose ionizationmode
        /// </summary>   
        public string IonizationMode;

        /// <summary>
        /// Property to expose Ionmode
        /// </summary>   
        public string IonMode;

        /// <summary>
        /// Property to expose Collision gas type
        /// </summary>   
        public string CollisionGas;
        /// <summary>
        /// Property to expose gas pressure
        /// </summary> 
        public double Pressure;

        /// <summary>
        /// Property to expose ionization energy
        /// </summary> 
        public double IonizationEnergy;

        /// <summary>
        /// Property to expose source name
        /// </summary> 
        public string SourceName;

        /// <summary>
        /// Property to expose Species string
        /// </summary> 
        public string Species;

        /// <summary>
        /// Property to expose expt type
        /// </summary> 
        public string ExperimentType;

        /// <summary>
        /// Property to expose spectrum type
        /// </summary> 
        public string SpectrumType;
        /// <summary>
        /// Property to expose column length.
        /// </summary> 
        public string Column;


        /// <summary>
        /// Property to expose mobile phase
        /// </summary> 
        public string MobilePhase;
        /// <summary>
        /// Property to expose gradient
        /// </summary> 
        public string Gradient;
        /// <summary>
        /// Property to expose temperature
        /// </summary> 
        public string Temperature;

        /// <summary>
        /// Property to expose reagent gas
        /// </summary> 
        public string ReagentGas;
        /// <summary>
        /// Property to expose operator name.
        /// </summary> 
        public string OperatorName;

        /// <summary>
        /// Property to expose date and time of acq for this spectrum.
        /// </summary> 
        public string DateAndTime;


        #region Search data
        
        /// <summary>
        /// Property to expose flag to select through tag
        /// </summary> 
        public bool TagSelect;
        /// <summary>
        /// Property to expose flag to select spectrum for
        /// quasimolecular ion search or not
        /// </summary> 
        public bool Select;

        /// <summary>
        /// Property to expose adduct mass
        /// </summary> 
        public double[] AdductMass;

        /// <summary>
        /// Properties to expose adduct names
        /// </summary>
        public string[] AdductNames;

        /// <summary>
        /// Property to expose adduct formula names
        /// </summary>
        public string[] AdductFormula;

        /// <summary>
        /// Property to expose RT shift window
        /// </summary> 
        public double RtWindow;  

        /// <summary>
        /// Property to expose adduct gain/loss
        /// </summary> 
        public bool[] AdductGainLoss;

        /// <summary>
        /// Property to expose rt adjust using
        /// </summary>
        public string RtAdjustUsing;

        /// <summary>
        /// Property to expose misc data
        /// </summary>
        public string MiscData;

        /// <summary>
        /// Property to expose Reference compound or not
        /// </summary> 
        public bool RtReference;

        #endregion
        #endregion
    }

    /// <summary>
    /// structure that holds instrument metrology information for a Mass/Z
    /// </summary>
    [Serializable()]
    public struct HmaSpectralDataPoint
    {
        #region Public Methods

        /// <summary>
        /// Construct a line for this data point
        /// </summary>
        /// <returns>Line for this data point</returns>
        public string ConstructDataPointString()
        {
            // Entries are separated by a single space and written as "KEY|value" with no space
            // after the bar. A value that contains a space, such as a culture-formatted number,
            // makes the line harder to split.
            string line = "MASS/Z|" + MassZ +
                          " INTENSITY|" + Intensity +
                          " FLAGS|" + Flags +
                          " MASS-RES|" + MassResolution +
                          " BASELINE|" + Baseline +
                          " NOISE|" + Noise +
                          " CHARGE-STATE|" + ChargeState +
                          " LINESHAPE|" + LineShape +
                          " CHI-SQ|" + ChiSquaredError;

            // The FIT-COEFF entry is left out entirely when FittingCoeff is null. An empty array
            // still prints the key, giving " FIT-COEFF|" with no values after it.
            var fitCoeff = string.Empty;
            if (FittingCoeff != null)
            {
                fitCoeff = " FIT-COEFF|";
                for (var i = 0; i < FittingCoeff.Length; i++)
                {
                    // Coefficients are joined with commas. For { 1.5, 2 } the entry becomes "
                    // FIT-COEFF|1.5,2" once the trailing comma is trimmed. In a culture whose
                    // decimal separator is a comma, the values can no longer be told apart.
                    fitCoeff += FittingCoeff[i] + ",";
                }
                // TrimEnd removes only the trailing separator that the loop leaves after the last
                // coefficient. The key itself ends with "|", so nothing else is trimmed.
                fitCoeff = fitCoeff.TrimEnd(',');
            }
            // Each data point line ends with "\r\n", so the strings for a run of points can be
            // concatenated directly into a block.
            line = line + fitCoeff + "\r\n";
            return line;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Property to expose  Mass/Z
        /// </summary>
        public double MassZ;
        /// <summary>
        /// Property to expose Data point Intensity
        /// </summary>
        public double Intensity;

        /// <summary>
        /// Property to expose Data point Mass resolution
        /// </summary>
        public double MassResolution;
         /// <summary>
        /// Property to expose Data point baseline.
        /// </summary>
        public double Baseline;

        /// <summary>
        /// Property to expose data point noise
        /// </summary>
        public double Noise;

        /// <summary>
        /// Property to expose data point charge state
        /// </summary>
        public int ChargeState;

        /// <summary>
        /// Property to expose Line shape of this point
        /// </summary>
        public int LineShape;

        /// <summary>
        /// Property to expose data point Chi squared error
        /// </summary>
        public double ChiSquaredError;

        /// <summary>
        /// Property to expose data point flags
        /// </summary>
        public byte Flags;

        /// <summary>
        /// Property to expose fitting coefficients
        /// </summary>
        public double[] FittingCoeff;
        #endregion
    }
}
