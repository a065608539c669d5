/*
 * Base class that fills a model from name/value pairs by reflection, matching the property name
 * exactly and with case.
 */
using System.Reflection;

namespace ObviLix.Models
{
    public class MsiEntity
    {
        public void SetProperty(string propertyName, string propertyValue)
        {
            PropertyInfo prop = GetType().GetProperty(propertyName);
            // Names with no matching property are skipped without error.
            if (prop != null)
                prop.SetValue(this, propertyValue, null);
        }
    }
}
