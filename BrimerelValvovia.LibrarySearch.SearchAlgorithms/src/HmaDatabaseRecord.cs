using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace BrimerelValvovia.LibrarySearch.SearchAlgorithms
{
    /// <summary>
    /// One compound of a library with its spectra. Strings start empty and arrays start with length
    /// zero, so readers never meet null. Setters raise PropertyChanged with the property name.
    /// </summary>
    [Serializable]
    public class HmaDatabaseRecord : INotifyPropertyChanged, ICloneable
    {
        private string _compound = string.Empty, _formula = string.Empty, _compoundClass = string.Empty, _casId = string.Empty, _chemSpiderId = string.Empty,
            _hmdbId = string.Empty, _keggId = string.Empty, _pubChemId = string.Empty, _inChiKey = string.Empty, _smilesDescription = string.Empty,
            _structure = string.Empty, _synonyms = string.Empty, _peptideSequence = string.Empty, _tag = string.Empty, _curator = string.Empty,
            _curationType = string.Empty, _libraryFile = string.Empty, _scanFilter = string.Empty, _fragmentationMode = string.Empty, _instrumentName = string.Empty;
        private int _compoundId, _mzCloudId;
        private ulong _dbKey;
        private bool _isSelected, _isEntrySaved;
        private double _result, _highResScore, _nistScore, _optDpScore, _rt, _precursorMassZ, _neutralMass, _collisionEnergy;
        private ObservableCollection<HmaSpectrumData> _spectrumData = new ObservableCollection<HmaSpectrumData>();

        /// <summary>
        /// Header of the legacy (version below 4) layout. A field, so its members can be set in place.
        /// </summary>
        public HmaSpectrumHeader SpectrumHeader = new HmaSpectrumHeader(string.Empty);

        public HmaDatabaseRecord()
        {
        }

        /// <summary>
        /// Sizes the top-peak arrays for the given number of peaks.
        /// </summary>
        public HmaDatabaseRecord(int peaksToUse)
        {
            PeakMassZ = new double[peaksToUse];
            PeakIntensities = new double[peaksToUse];
        }

        public ulong DbKey { get { return _dbKey; } set { _dbKey = value; OnPropertyChanged("DbKey"); } }
        public int CompoundId { get { return _compoundId; } set { _compoundId = value; OnPropertyChanged("CompoundId"); } }
        public string Compound { get { return _compound; } set { _compound = value; OnPropertyChanged("Compound"); } }
        public string Formula { get { return _formula; } set { _formula = value; OnPropertyChanged("Formula"); } }
        public string CompoundClass { get { return _compoundClass; } set { _compoundClass = value; OnPropertyChanged("CompoundClass"); } }
        public string CasId { get { return _casId; } set { _casId = value; OnPropertyChanged("CasId"); } }
        public string ChemSpiderId { get { return _chemSpiderId; } set { _chemSpiderId = value; OnPropertyChanged("ChemSpiderId"); } }
        public string HMDBId { get { return _hmdbId; } set { _hmdbId = value; OnPropertyChanged("HMDBId"); } }
        public string KEGGId { get { return _keggId; } set { _keggId = value; OnPropertyChanged("KEGGId"); } }
        public string PubChemId { get { return _pubChemId; } set { _pubChemId = value; OnPropertyChanged("PubChemId"); } }
        public string InChiKey { get { return _inChiKey; } set { _inChiKey = value; OnPropertyChanged("InChiKey"); } }
        public string SmilesDescription { get { return _smilesDescription; } set { _smilesDescription = value; OnPropertyChanged("SmilesDescription"); } }
        public string Structure { get { return _structure; } set { _structure = value; OnPropertyChanged("Structure"); } }
        public string Synonyms { get { return _synonyms; } set { _synonyms = value; OnPropertyChanged("Synonyms"); } }
        public string PeptideSequence { get { return _peptideSequence; } set { _peptideSequence = value; OnPropertyChanged("PeptideSequence"); } }
        public string Tag { get { return _tag; } set { _tag = value; OnPropertyChanged("Tag"); } }
        public int mzCloudId { get { return _mzCloudId; } set { _mzCloudId = value; OnPropertyChanged("mzCloudId"); } }
        public string Curator { get { return _curator; } set { _curator = value; OnPropertyChanged("Curator"); } }
        public string CurationType { get { return _curationType; } set { _curationType = value; OnPropertyChanged("CurationType"); } }
        public string LibraryFile { get { return _libraryFile; } set { _libraryFile = value; OnPropertyChanged("LibraryFile"); } }
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged("IsSelected"); } }
        public bool IsEntrySaved { get { return _isEntrySaved; } set { _isEntrySaved = value; OnPropertyChanged("IsEntrySaved"); } }
        public double Result { get { return _result; } set { _result = value; OnPropertyChanged("Result"); } }
        public double HighResScore { get { return _highResScore; } set { _highResScore = value; OnPropertyChanged("HighResScore"); } }
        public double NistScore { get { return _nistScore; } set { _nistScore = value; OnPropertyChanged("NistScore"); } }
        public double OptDpScore { get { return _optDpScore; } set { _optDpScore = value; OnPropertyChanged("OptDpScore"); } }
        public double Rt { get { return _rt; } set { _rt = value; OnPropertyChanged("Rt"); } }
        public double PrecursorMassZ { get { return _precursorMassZ; } set { _precursorMassZ = value; OnPropertyChanged("PrecursorMassZ"); } }
        public double NeutralMass { get { return _neutralMass; } set { _neutralMass = value; OnPropertyChanged("NeutralMass"); } }
        public double CollisionEnergy { get { return _collisionEnergy; } set { _collisionEnergy = value; OnPropertyChanged("CollisionEnergy"); } }
        public string ScanFilter { get { return _scanFilter; } set { _scanFilter = value; OnPropertyChanged("ScanFilter"); } }
        public string FragmentationMode { get { return _fragmentationMode; } set { _fragmentationMode = value; OnPropertyChanged("FragmentationMode"); } }
        public string InstrumentName { get { return _instrumentName; } set { _instrumentName = value; OnPropertyChanged("InstrumentName"); } }

        public double[] Masses { get; set; } = new double[0];
        public double[] Intensities { get; set; } = new double[0];
        public double[] Accuracy { get; set; } = new double[0];
        public byte[] Flags { get; set; } = new byte[0];
        public double[] PeakMassZ { get; set; } = new double[0];
        public double[] PeakIntensities { get; set; } = new double[0];
        public HmaSpectralDataPoint[] SpectralDataPoints { get; set; } = new HmaSpectralDataPoint[0];

        public ObservableCollection<HmaSpectrumData> SpectrumData { get { return _spectrumData; } set { _spectrumData = value; OnPropertyChanged("SpectrumData"); } }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Copies the record with its own arrays and its own copies of the spectra. The copy has no
        /// PropertyChanged subscribers.
        /// </summary>
        public object Clone()
        {
            var copy = (HmaDatabaseRecord)MemberwiseClone();
            copy.PropertyChanged = null;
            copy.Masses = (double[])Masses?.Clone();
            copy.Intensities = (double[])Intensities?.Clone();
            copy.Accuracy = (double[])Accuracy?.Clone();
            copy.Flags = (byte[])Flags?.Clone();
            copy.PeakMassZ = (double[])PeakMassZ?.Clone();
            copy.PeakIntensities = (double[])PeakIntensities?.Clone();
            copy.SpectralDataPoints = (HmaSpectralDataPoint[])SpectralDataPoints?.Clone();
            copy._spectrumData = _spectrumData == null ? null : new ObservableCollection<HmaSpectrumData>(_spectrumData.Select(s => (HmaSpectrumData)s.Clone()));
            return copy;
        }
    }
}
