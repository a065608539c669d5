/*
 * Holds one spectrum record for display and search: text and numeric metadata, peak arrays and
 * match scores. Properties backed by private fields raise PropertyChanged on every set through
 * OnPropertyChanged. The auto-properties (IDs, arrays, Version, Date, scores and the remaining
 * text fields) raise nothing, so a bound view does not refresh when they change. The parameterless
 * constructor leaves strings and arrays null, while the string constructor fills them with empty
 * values. Clone returns a shallow copy.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    [Serializable]
    public class HmaSpectrumData : INotifyPropertyChanged, ICloneable
    {
        #region Private Members

        /// <summary>
        /// Backing fields for the notifying properties below; reference fields start out null until
        /// a setter or the string constructor assigns them.
        /// </summary>
        private string _mzCloudspectrumURL, _scanFilter, _polarity, _collisionEnergy, _fragmentaionMode, _massAnalyzer, _ionizationMode, _instrumentName, _instrumentOperator, _rawFileURL, _curator;
        private double _rt, _precursorMass, _neutralMass, _maxIntensity;
        private int _scanNumber;
        private bool _isSelected;
        #endregion Members

        #region Bingo View - Public Properties

        /// <summary>
        /// Each set raises PropertyChanged even when the new value equals the old one, so listeners
        /// may see repeated notifications.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged("IsSelected"); } }

        public string mzCloudspectrumURL { get { return _mzCloudspectrumURL; } set { _mzCloudspectrumURL = value; OnPropertyChanged("mzCloudspectrumURL"); } }

        public string ScanFilter { get { return _scanFilter; } set { _scanFilter = value; OnPropertyChanged("ScanFilter"); } }

        public double RT { get { return _rt; } set { _rt = value; OnPropertyChanged("RT"); } }

        /// <summary>
        /// The name passed to OnPropertyChanged must match the property's own spelling, here
        /// "Scannumber", or bindings on that property will not update.
        /// </summary>
        public int Scannumber { get { return _scanNumber; } set { _scanNumber = value; OnPropertyChanged("Scannumber"); } }

        public double Precusormass { get { return _precursorMass; } set { _precursorMass = value; OnPropertyChanged("Precusormass"); } }

        public double Neutralmass { get { return _neutralMass; } set { _neutralMass = value; OnPropertyChanged("Neutralmass"); } }

        public string Polarity { get { return _polarity; } set { _polarity = value; OnPropertyChanged("Polarity"); } }

        public string CollisionEnergy { get { return _collisionEnergy; } set { _collisionEnergy = value; OnPropertyChanged("CollisionEnergy"); } }

        public string FragmentationMode { get { return _fragmentaionMode; } set { _fragmentaionMode = value; OnPropertyChanged("FragmentationMode"); } }

        public string MassAnalyzer { get { return _massAnalyzer; } set { _massAnalyzer = value; OnPropertyChanged("MassAnalyzer"); } }

        public string IonizationMode { get { return _ionizationMode; } set { _ionizationMode = value; OnPropertyChanged("IonizationMode"); } }

        public string InstrumentName { get { return _instrumentName; } set { _instrumentName = value; OnPropertyChanged("InstrumentName"); } }

        public string InstrumentOperator { get { return _instrumentOperator; } set { _instrumentOperator = value; OnPropertyChanged("InstrumentOperator"); } }

        public double MaxIntensity { get { return _maxIntensity; } set { _maxIntensity = value; OnPropertyChanged("MaxIntensity"); } }

        public string RawFileURL { get { return _rawFileURL; } set { _rawFileURL = value; OnPropertyChanged("RawFileURL"); } }

        public string Curator { get { return _curator; } set { _curator = value; OnPropertyChanged("Curator"); } }

        /// <summary>
        /// This and the following auto-properties bypass OnPropertyChanged, so changing them after
        /// binding does not notify the view.
        /// </summary>
        public int CompoundID { get; set; }

        public int SpectrumID { get; set; }

        public double[] blobMass { get; set; }

        public double[] blobIntensity { get; set; }

        public double[] blobAccuracy { get; set; }

        public double[] blobResolution { get; set; }

        public double[] blobNoises { get; set; }

        public byte[] blobFlags { get; set; }

        public double[] blobTopPeak { get; set; }

        public int Version { get; set; }

        public string Date { get; set; }

        //GUI BINGO SCORES
        public double Result { get; set; }
        /// <summary>
        /// These scores are not set by either constructor and stay 0 until assigned.
        /// </summary>
        public double NistScore { get; set; }
        public double OptDpScore { get; set; }
        public double HighResScore { get; set; }
        public double DeltaMass { get; set; }

        public string CurationType { get; set; }

        public string PrecursorIonType { get; set; }

        public string Accession { get; set; }

        #endregion Bingo View - Public Properties

        #region Constructor

        public HmaSpectrumData()
        {
        }

        /// <summary>
        /// Fills every text and array property with an empty value so consumers can read lengths
        /// and strings without null checks. CollisionEnergy is the one exception, starting as
        /// "0.0".
        /// </summary>
        public HmaSpectrumData(string str)
            : this()
        {
            // No handler can be attached during construction, so the notifying setters called here
            // find PropertyChanged null and raise nothing.
            CompoundID = 0;
            SpectrumID = 0;
            mzCloudspectrumURL = String.Empty;
            ScanFilter = String.Empty;
            RT = 0;
            Scannumber = 0;
            Precusormass = 0;
            Neutralmass = 0;
            Polarity = String.Empty;
            CollisionEnergy = "0.0";
            FragmentationMode = String.Empty;
            MassAnalyzer = String.Empty;
            IonizationMode = String.Empty;
            InstrumentName = String.Empty;
            InstrumentOperator = String.Empty;
            // Zero-length arrays rather than null, so code reading blobMass.Length gets 0 instead
            // of an exception.
            blobMass = new double[0];
            blobIntensity = new double[0];
            blobAccuracy = new double[0];
            blobResolution = new double[0];
            blobNoises = new double[0];
            blobFlags = new byte[0];
            blobTopPeak = new double[0];
            Version = 0;
            Date = String.Empty;
            MaxIntensity = 0;
            RawFileURL = String.Empty;
            Curator = String.Empty;
            CurationType = String.Empty;
            PrecursorIonType = String.Empty;
            Accession = String.Empty;
        }

        #endregion Constructor

        #region ICloneable members

        public object Clone()
        {
            // MemberwiseClone copies field values only, so the clone shares the same peak arrays
            // as the original. Writing into an element of one record's array changes the other,
            // while assigning a new array does not. The PropertyChanged delegate is copied too, so
            // the clone keeps the original's subscribers.
            return this.MemberwiseClone();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name only when no argument is given;
        /// every setter here passes the name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the event is null and the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion ICloneable members
    }
}
