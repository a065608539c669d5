/*
 * Backs the per-package configuration screen shown inside a nested controller. The constructor
 * keeps only the package's configurable properties and wraps each one in a
 * PackageConfigurationProperty. The view then selects one property and sends chosen values through
 * the list command, which writes them back to the original property.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using ObviLix.Models;

namespace ObviLix.ViewModels
{
    public sealed class PackageConfigurationViewModel : ProcessViewModel
    {
        private List<PackageConfigurationProperty> _msiProperties;
        private PackageConfigurationProperty _selectedMsiProperty;

        #region Getters/Setters

        public List<PackageConfigurationProperty> MsiProperties
        {
            get
            {
                return _msiProperties;
            }
            set
            {
                _msiProperties = value;
                RaisePropertyChanged(() => MsiProperties);
            }
        }

        public PackageConfigurationProperty SelectedMsiProperty
        {
            get
            {
                return _selectedMsiProperty;
            }
            set
            {
                _selectedMsiProperty = value;
                RaisePropertyChanged(() => SelectedMsiProperty);
            }
        }

        #endregion

        public PackageConfigurationViewModel(MsiPackage msiPackage)
        {
            ScreenTitle = "Package Configuration: '" + msiPackage.DisplayName + "'";

            // Neither Next nor Close is offered on this screen.
            CanGoNext = false;
            CanClose = false;

            // Properties not flagged configurable are left out entirely; a package with none gives
            // an empty list.
            List<MsiProperty> configurableMsiProperties = msiPackage.MsiProperties.Where(p => p.IsConfigurable).ToList();
            ParsePackages(configurableMsiProperties);
        }

        private void ParsePackages(List<MsiProperty> configurableMsiProperties)
        {
            // Writes the field directly, so no change notification is raised; the list is complete
            // before the constructor returns.
            _msiProperties = new List<PackageConfigurationProperty>();

            foreach (MsiProperty msiProperty in configurableMsiProperties)
            {
                var packageConfigurationProperty = PackageConfigurationProperty.GetPackageConfigurationProperty(msiProperty);
                _msiProperties.Add(packageConfigurationProperty);
            }
        }

        #region Commands

        public RelayCommand<string> ValueSelectedFromListCommand
        {
            get
            {
                return new RelayCommand<string>(ValueSelectedFromList);
            }
        }

        /// <summary>
        /// A property must be selected first; the value goes to that property's original, see
        /// SetSelectedValueFromList.
        /// </summary>
        private void ValueSelectedFromList(string value)
        {
            SelectedMsiProperty.SetSelectedValueFromList(value);
        }

        #endregion
    }
}
