/*
 * Holds one compound record (name, formula, database identifiers, precursor mass, adduct, charge,
 * polarity, retention-time range and processing flags) as bindable properties. Each setter raises
 * PropertyChanged through OnPropertyChanged so bound views can refresh; Polarity raises it only
 * when the value actually changes. Properties marked XmlIgnore are skipped by XmlSerializer, and
 * the rest are written and read back. The constructor sets its defaults through the setters, so
 * each assignment also goes through OnPropertyChanged, before any handler can be attached.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.Classes
{
	public class CompoundInfo : INotifyPropertyChanged
	{
		private string _compound;
		private string _formula;
		private string _peptideSequence;
		private string _hmdbId;
		private string _keggId;
		private string _pubchemId;
		private string _chemspiderId;
		/// <summary>
		/// Nullable, so null means no identifier; the constructor starts it at null, as it does for
		/// _charge.
		/// </summary>
		private int? _mzCloudId;
		private string _smilesDescription;
		private string _inChiKey;
		private string _tag;
		private string _casId;
		private string _compoundClass;
		private double _precursorMass;
		private string _rawFile;
		private string _molFile;
		private string _adduct;
		private string _status;
		private string _curator;
		private string _curationType;
		/// <summary>
		/// These three flags are strings, not bools, and start as empty strings.
		/// </summary>
		private string _isThresholded;
		private string _isRecalibrated;
		private string _isAveraged;
		private string _polarity;
		private string _rtRange;
		private int? _charge;
		private bool _isValid;

		/// <summary>
		/// XmlIgnore keeps this property out of serialized XML, so after deserialization it holds
		/// whatever the parameterless constructor set.
		/// </summary>
		[XmlIgnore]
		public string IsRecalibrated
		{
			get => _isRecalibrated;
			set { _isRecalibrated = value; OnPropertyChanged(); }
		}

		[XmlIgnore]
		public string IsAveraged
		{
			get => _isAveraged;
			set { _isAveraged = value; OnPropertyChanged(); }
		}

		[XmlIgnore]
		public string IsThresholded
		{
			get => _isThresholded;
			set { _isThresholded = value; OnPropertyChanged(); }
		}

		[XmlIgnore]
		public string Status
		{
			get => _status;
			set { _status = value; OnPropertyChanged(); }
		}

		public string Compound
		{
			get => _compound;
			set { _compound = value; OnPropertyChanged(); }
		}

		public string Formula
		{
			get => _formula;
			set { _formula = value; OnPropertyChanged(); }
		}

		public string CasId
		{
			get => _casId;
			set { _casId = value; OnPropertyChanged(); }
		}

		public string PeptideSequence
		{
			get => _peptideSequence;
			set { _peptideSequence = value; OnPropertyChanged(); }
		}

		public string ChemSpiderId
		{
			get => _chemspiderId;
			set { _chemspiderId = value; OnPropertyChanged(); }
		}
		public string HMDBId
		{
			get => _hmdbId;
			set { _hmdbId = value; OnPropertyChanged(); }
		}
		public string KEGGId
		{
			get => _keggId;
			set { _keggId = value; OnPropertyChanged(); }
		}
		public string PubChemId
		{
			get => _pubchemId;
			set { _pubchemId = value; OnPropertyChanged(); }
		}

		public string SmilesDescription
		{
			get => _smilesDescription;
			set { _smilesDescription = value; OnPropertyChanged(); }
		}

		public string InChiKey
		{
			get => _inChiKey;
			set { _inChiKey = value; OnPropertyChanged(); }
		}

		public string Curator
		{
			get => _curator;
			set { _curator = value; OnPropertyChanged(); }
		}

		public string CurationType
		{
			get => _curationType;
			set { _curationType = value; OnPropertyChanged(); }
		}

		public string Tag
		{
			get => _tag;
			set { _tag = value; OnPropertyChanged(); }
		}

		public string CompoundClass
		{
			get => _compoundClass;
			set { _compoundClass = value; OnPropertyChanged(); }
		}

		public double PrecursorMass
		{
			get => _precursorMass;
			set { _precursorMass = value; OnPropertyChanged(); }
		}

		public string RawFile
		{
			get => _rawFile;
			set { _rawFile = value; OnPropertyChanged(); }
		}

		public string MolFile
		{
			get => _molFile;
		    set { _molFile = value; OnPropertyChanged(); }
		}

		public string Adduct
		{
			get => _adduct;
			set { _adduct = value; OnPropertyChanged(); }
		}

		public int? Charge
		{
			get => _charge;
			set { _charge = value; OnPropertyChanged(); }
		}

		public string Polarity
		{
			get => _polarity;
			set
			{
				// Unlike the other setters, this one compares first, so assigning the current
				// value raises no event.
				if (_polarity != value)
				{
					_polarity = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Since XmlSerializer builds objects through the parameterless constructor and this
		/// property is ignored, a deserialized record always comes back with IsValid true.
		/// </summary>
		[XmlIgnore]
		public bool IsValid
		{
			get => _isValid;
			set { _isValid = value; OnPropertyChanged(); }
		}

		public string RtRange
		{
			get
			{
				// A null or empty stored value reads as an empty string; otherwise surrounding
				// whitespace is trimmed, so " 1.20-3.40 " reads as "1.20-3.40". The field keeps
				// the untrimmed text, but the trimmed getter value is what gets serialized.
				if (string.IsNullOrEmpty(_rtRange))
				{
					return string.Empty;
				}
				return _rtRange.Trim();
			}
			set { _rtRange = value; OnPropertyChanged(); }
		}

		public int? mzCloudId
		{
			get => _mzCloudId;
			set { _mzCloudId = value; OnPropertyChanged(); }
		}

		public CompoundInfo()
		{
			// The default compound name comes from the project resources rather than a literal.
			Compound = Resources.DefaultCompoundName;
			Formula = string.Empty;
			PeptideSequence = string.Empty;
			CasId = string.Empty;
			CompoundClass = string.Empty;
			Tag = string.Empty;
			ChemSpiderId = string.Empty;
			HMDBId = string.Empty;
			KEGGId = string.Empty;
			PubChemId = string.Empty;
			SmilesDescription = string.Empty;
			InChiKey = string.Empty;
			RawFile = string.Empty;
			MolFile = string.Empty;
			IsAveraged = string.Empty;
			IsRecalibrated = string.Empty;
			IsThresholded = string.Empty;
			IsValid = true;

			PrecursorMass = 0;
			Adduct = string.Empty;
			// Polarity starts as "+"; the field is null at this point, so the comparison passes
			// and the event fires.
			Polarity = "+";
			mzCloudId = null;
			Charge = null;
			// The range is stored as text in "start-end" form, here two zero values.
			RtRange = "0.00-0.00";
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName supplies the calling property's name, so setters pass no argument. With
		/// no subscribers, the null-conditional call does nothing.
		/// </summary>
		public void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
