/*
 * Builds a selectable option from a property sub-value, tagging it with the owning property's name
 * as its group, so options of one property share a group, and marking it selected when it matches
 * that property's current value.
 */
using ObviLix.Models;

namespace ObviLix.ViewModels
{
    public class PackageConfigurationPropertyOption : MsiPropertyOption
    {
        public string Group { get; set; }
        public bool IsSelected { get; set; }

        #region Factory
        public static PackageConfigurationPropertyOption GetPackageConfigurationPropertyOption(MsiPropertyOption msiPropertyOption, string propertyName, string propertyValue)
        {
            var packageConfigurationPropertyOption = new PackageConfigurationPropertyOption
            {
                Label = msiPropertyOption.Label,
                Value = msiPropertyOption.Value,
                Group = propertyName
            };

            // Plain case-sensitive string equality: sub-value "Yes" against current value "yes"
            // leaves IsSelected false.
            packageConfigurationPropertyOption.IsSelected = packageConfigurationPropertyOption.Value == propertyValue;

            return packageConfigurationPropertyOption;
        }
        #endregion
    }
}
