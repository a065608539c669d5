using System.Globalization;
using System.Windows.Controls;
using BrimerelValvovia.UIComponents.Properties;

namespace Thermofisher.UIComponents.Classes
{
    /// <summary>
    /// Validation rule for multi filter input fields.
    /// </summary>
    public class ValidationRules : ValidationRule
    {
        /// <summary>
        /// Validates the given value.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <param name="cultureInfo">The culture.</param>
        /// <returns>The validation result.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The cast throws for a value that is not a string, and a null value is not equal to
            // empty, so null passes.
            if ((string)value != string.Empty)
            {
                return new ValidationResult(true, null);
            }

            // An empty field still counts as valid, so input is not blocked; the result only
            // carries the message shown for an empty filter field.
            return new ValidationResult(true, Resources.MultiFilter_EmptyField);
        }
    }
}
