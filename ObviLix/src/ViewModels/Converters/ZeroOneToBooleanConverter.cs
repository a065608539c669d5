using System;
using System.Globalization;
using System.Windows.Data;

namespace ObviLix.ViewModels.Converters
{
    /// <summary>
    /// Only "1" maps to true. Null and every other value map to false. Converting back gives "1"
    /// for true and "0" for anything else.
    /// </summary>
    public class ZeroOneToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return false;

            switch (value.ToString().ToLower())
            {
                case "1":
                    return true;
                case "0":
                    return false;
                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return (bool) value ? "1" : "0";
            return "0";
        }
    }
}
