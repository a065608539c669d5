using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// One row of the multi-filter grid of the search screen. Each counter counts the writes of the
	/// value of its filter type; two writes come from choosing the type, more mean the user edited it.
	/// </summary>
	[Serializable]
	public class NestedFilter : INotifyPropertyChanged
	{
		private bool _isFilterChecked;
		private string _filterType;
		private string filterValue1;
		private string _filterValue2;
		private double _precursorMass;
		private double _collisionEnergy;
		private double _retentionTime;
		private double _minRT;
		private double _maxRT;
		private int precursorCounter;
		private int collisionEnergyCounter;
		private int retentionTimeCounter;
		private int minRtCounter;
		private int maxRtCounter;

		public int ID { get; set; }
		public List<string> FilterFields { get; set; }
		public bool EnableFilterType { get; set; }
		public bool EnableValueType { get; set; }
		public bool IsValueChanged { get; set; }
		public string ValidationMsg { get; set; }
		public string SelectedPrecursorToleranceUnit { get; set; }
		public bool IsAmuVisible { get; set; }
		public bool IsPpmVisible { get; set; }
		public bool IsMmuVisible { get; set; }
		public double PrecursorMassTemp { get; set; }
		public double CollisionEnergyTemp { get; set; }
		public double RetentionTimeTemp { get; set; }
		public double MinRTTemp { get; set; }
		public double MaxRTTemp { get; set; }

		private bool _criterion1Error;
		public bool Criterion1Error
		{
			get => _criterion1Error;
			set { _criterion1Error = value; OnPropertyChanged(); }
		}

		private bool _criterion2Error;
		public bool Criterion2Error
		{
			get => _criterion2Error;
			set { _criterion2Error = value; OnPropertyChanged(); }
		}

		public bool IsFilterChecked
		{
			get => _isFilterChecked;
			set
			{
				_isFilterChecked = value;
				if (value)
				{
					EnableFilterType = true;
					FilterFields = LibrarySearchDB.SearchFields.ToList();
					Criterion1Error = true;
					Criterion2Error = true;
				}
				else
				{
					FilterType = string.Empty;
					FilterValue1 = string.Empty;
					FilterValue2 = string.Empty;
					FilterFields = null;
					EnableFilterType = false;
					Criterion1Error = false;
					Criterion2Error = false;
				}
				OnPropertyChanged();
				OnPropertyChanged(nameof(FilterFields));
				OnPropertyChanged(nameof(EnableFilterType));
			}
		}

		/// <summary>
		/// Choosing a type fills both values from the current scan and run.
		/// </summary>
		public string FilterType
		{
			get => _filterType;
			set
			{
				_filterType = value;
				EnableValueType = !string.IsNullOrEmpty(value);
				if (EnableValueType)
				{
					IsValueChanged = true;
					switch (value)
					{
						case LibrarySearchDB.PrecursorColumn:
							SetValues(PrecursorMass.ToString(), string.Empty);
							break;
						case LibrarySearchDB.CollisionEnergy:
							SetValues(CollisionEnergy.ToString(), string.Empty);
							break;
						case LibrarySearchDB.RetentionTime:
							SetValues(RetentionTime.ToString(), string.Empty);
							break;
						case LibrarySearchDB.RetentionTimeRange:
							SetValues(MinRT.ToString(), MaxRT.ToString());
							break;
						case LibrarySearchDB.FragmentationMode:
							SetValues("Match", null);
							break;
						case LibrarySearchDB.CompoundClass:
						case LibrarySearchDB.CuratedSpectra:
							SetValues(null, null);
							break;
						default:
							SetValues(string.Empty, null);
							break;
					}
				}
				OnPropertyChanged();
				OnPropertyChanged(nameof(EnableValueType));
			}
		}

		public string FilterValue1
		{
			get => filterValue1;
			set
			{
				filterValue1 = value;
				switch (FilterType)
				{
					case LibrarySearchDB.PrecursorColumn: precursorCounter++; break;
					case LibrarySearchDB.CollisionEnergy: collisionEnergyCounter++; break;
					case LibrarySearchDB.RetentionTime: retentionTimeCounter++; break;
					case LibrarySearchDB.RetentionTimeRange: minRtCounter++; break;
				}
				Criterion1Error = HasError(value);
				OnPropertyChanged();
			}
		}

		public string FilterValue2
		{
			get => _filterValue2;
			set
			{
				_filterValue2 = value;
				if (FilterType == LibrarySearchDB.RetentionTimeRange)
				{
					maxRtCounter++;
				}
				Criterion2Error = HasError(value);
				OnPropertyChanged();
			}
		}

		public double PrecursorMass
		{
			get => _precursorMass;
			set { _precursorMass = value; ShowValue(LibrarySearchDB.PrecursorColumn, value); }
		}

		public double CollisionEnergy
		{
			get => _collisionEnergy;
			set { _collisionEnergy = value; ShowValue(LibrarySearchDB.CollisionEnergy, value); }
		}

		public double RetentionTime
		{
			get => _retentionTime;
			set { _retentionTime = value; ShowValue(LibrarySearchDB.RetentionTime, value); }
		}

		public double MinRT
		{
			get => _minRT;
			set { _minRT = value; ShowValue(LibrarySearchDB.RetentionTimeRange, value); }
		}

		public double MaxRT
		{
			get => _maxRT;
			set
			{
				_maxRT = value;
				if (FilterType == LibrarySearchDB.RetentionTimeRange)
				{
					_filterValue2 = value.ToString();
					OnPropertyChanged(nameof(FilterValue2));
				}
			}
		}

		public int PrecursorCounter
		{
			get => precursorCounter;
			set { precursorCounter = value; ShowCounted(LibrarySearchDB.PrecursorColumn, value, PrecursorMassTemp, PrecursorMass); }
		}

		public int CollisionEnergyCounter
		{
			get => collisionEnergyCounter;
			set { collisionEnergyCounter = value; ShowCounted(LibrarySearchDB.CollisionEnergy, value, CollisionEnergyTemp, CollisionEnergy); }
		}

		public int RetentionTimeCounter
		{
			get => retentionTimeCounter;
			set { retentionTimeCounter = value; ShowCounted(LibrarySearchDB.RetentionTime, value, RetentionTimeTemp, RetentionTime); }
		}

		public int MinRtCounter
		{
			get => minRtCounter;
			set { minRtCounter = value; ShowCounted(LibrarySearchDB.RetentionTimeRange, value, MinRTTemp, MinRT); }
		}

		public int MaxRtCounter
		{
			get => maxRtCounter;
			set { maxRtCounter = value; ShowCounted(LibrarySearchDB.RetentionTimeRange, value, MaxRTTemp, MaxRT); }
		}

		/// <summary>
		/// Clears the first value and then writes it, so the counter of the type rises by two.
		/// </summary>
		private void SetValues(string value1, string value2)
		{
			FilterValue1 = string.Empty;
			FilterValue1 = value1;
			FilterValue2 = string.Empty;
			FilterValue2 = value2;
		}

		private void ShowValue(string type, double value)
		{
			if (FilterType == type)
			{
				filterValue1 = value.ToString();
				OnPropertyChanged(nameof(FilterValue1));
			}
		}

		private void ShowCounted(string type, int counter, double temp, double value)
		{
			ShowValue(type, counter > 1 ? temp : value);
		}

		/// <summary>
		/// A null value is no error; an empty one is, and so is a non-numeric one for a numeric type.
		/// </summary>
		private bool HasError(string value)
		{
			if (value == null)
			{
				return false;
			}
			string message = null;
			switch (FilterType)
			{
				case LibrarySearchDB.PrecursorColumn:
				case LibrarySearchDB.PrecursorMassRange:
					message = Resources.MultiFilter_PrecursorValidation;
					break;
				case LibrarySearchDB.CollisionEnergy:
					message = Resources.MultiFilter_CollisionEnergyValidation;
					break;
				case LibrarySearchDB.RetentionTime:
				case LibrarySearchDB.RetentionTimeRange:
					message = Resources.MultiFilter_RangeFilterValidation;
					break;
			}
			if (message != null && value.Length > 0 && !double.TryParse(value, out _))
			{
				ValidationMsg = message;
				return true;
			}
			return value.Length == 0;
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
