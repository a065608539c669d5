/*
 * Wraps a package property for the configuration screen: the factory copies the property's fields,
 * keeps a reference to the original and turns each sub-value into a selectable option. Choosing a
 * value writes it to the original property, not to this copy.
 */
using System.Collections.Generic;
using ObviLix.Models;

namespace ObviLix.ViewModels
{
    public class PackageConfigurationProperty : MsiProperty
    {
        public MsiProperty OriginalMsiPropertyReference { get; set; }

        public PackageConfigurationProperty()
        {
            PropertyOptions = new List<PackageConfigurationPropertyOption>();
        }

        public List<PackageConfigurationPropertyOption> PropertyOptions { get; set; }

        public void SetSelectedValueFromList(string value)
        {
            // Only the original property changes; this copy's Value and the options' IsSelected
            // flags keep the values they had when built.
            OriginalMsiPropertyReference.Value = value;
        }

        #region Factory

        public static PackageConfigurationProperty GetPackageConfigurationProperty(MsiProperty msiProperty)
        {
            var packageConfigurationProperty = new PackageConfigurationProperty
            {
                OriginalMsiPropertyReference = msiProperty,
                Name = msiProperty.Name,
                Value = msiProperty.Value,
                InputLabel = msiProperty.InputLabel,
                Validator = msiProperty.Validator,
                IsConfigurable = msiProperty.IsConfigurable,
                Type = msiProperty.Type,
                SubValues = msiProperty.SubValues
            };

            // One option per sub-value, each marked selected when its value equals the property's
            // current value; with no sub-values PropertyOptions stays empty.
            foreach (MsiPropertyOption subValue in packageConfigurationProperty.SubValues)
            {
                PackageConfigurationPropertyOption propertyOption = PackageConfigurationPropertyOption.GetPackageConfigurationPropertyOption(subValue, msiProperty.Name, msiProperty.Value);
                packageConfigurationProperty.PropertyOptions.Add(propertyOption);
            }

            return packageConfigurationProperty;
        }

        #endregion
    }
}
