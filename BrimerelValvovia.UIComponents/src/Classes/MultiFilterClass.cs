using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrimerelValvovia.UIComponents.Properties;

namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// One row of the filter pop-up of the maintain screen. The category decides which values the
	/// row needs: numeric categories need numbers, text categories a non-empty first value, and the
	/// list categories take their value from SelectedComboboxItem.
	/// </summary>
	public class MultiFilterClass : INotifyPropertyChanged
	{
		private bool _selectedFilter;
		private string _selectedFilterCategory;
		private string _filterValue1;
		private string _filterValue2;
		private bool _criterion1Error;
		private bool _criterion2Error;

		public string SelectedComboboxItem { get; set; }
		public string SelectedPrecursorToleranceUnit { get; set; }
		public string ValidationMsg { get; set; }

		public bool SelectedFilter
		{
			get => _selectedFilter;
			set { _selectedFilter = value; OnPropertyChanged(); Validate(); }
		}

		public string SelectedFilterCategory
		{
			get => _selectedFilterCategory;
			set { _selectedFilterCategory = value; OnPropertyChanged(); Validate(); }
		}

		public string FilterValue1
		{
			get => _filterValue1;
			set { _filterValue1 = value; OnPropertyChanged(); Validate(); }
		}

		public string FilterValue2
		{
			get => _filterValue2;
			set { _filterValue2 = value; OnPropertyChanged(); Validate(); }
		}

		public bool Criterion1Error
		{
			get => _criterion1Error;
			set { _criterion1Error = value; OnPropertyChanged(); }
		}

		public bool Criterion2Error
		{
			get => _criterion2Error;
			set { _criterion2Error = value; OnPropertyChanged(); }
		}

		private void Validate()
		{
			string category = SelectedFilterCategory;
			ValidationMsg = null;
			if (string.IsNullOrEmpty(category))
			{
				Criterion1Error = SelectedFilter;
				Criterion2Error = false;
				return;
			}
			string message = null;
			bool secondValue = true;
			if (category == Resources.MaintDraw_RecordGrid_Precursormz || category == Resources.PrecursorMassRange)
			{
				message = Resources.MultiFilter_PrecursorValidation;
			}
			else if (category == Resources.MaintDraw_RecordGrid_CollisionEnergy)
			{
				message = Resources.MultiFilter_CollisionEnergyValidation;
			}
			else if (category == Resources.MaintDraw_RecordGrid_RetentionTime || category == Resources.RetentionTimeRange)
			{
				message = Resources.MultiFilter_RangeFilterValidation;
			}
			else
			{
				secondValue = false;
			}
			bool listCategory = category == Resources.MaintDraw_RecordGrid_CompoundClass || category == Resources.MaintDraw_RecordGrid_FragmentationMode
				|| category == Resources.MaintDraw_RecordGrid_CurationType;
			Criterion1Error = !listCategory && HasError(FilterValue1, message);
			Criterion2Error = secondValue && HasError(FilterValue2, message);
		}

		private bool HasError(string value, string message)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return true;
			}
			if (message != null && !double.TryParse(value, out _))
			{
				ValidationMsg = message;
				return true;
			}
			return false;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
