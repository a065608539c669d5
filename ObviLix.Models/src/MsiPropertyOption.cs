/*
 * Reads the selectable options of an MSI property from XML child nodes: each node gives a label
 * from its Label attribute and a value from its inner text.
 */
using System.Collections.Generic;
using System.Xml;

namespace ObviLix.Models
{
    public class MsiPropertyOption
    {
        public string Label { get; set; }

        public string Value { get; set; }

        public static MsiPropertyOption GetMsiPropertyOption(XmlNode xmlMsiPropertyOption)
        {
            var msiPropertyOption = new MsiPropertyOption();

            // Non-element nodes such as text or comments have no attribute collection, so they
            // come back as an option whose Label and Value stay null.
            if (xmlMsiPropertyOption?.Attributes == null)
            {
                return msiPropertyOption;
            }

            msiPropertyOption.Label = xmlMsiPropertyOption.Attributes["Label"]?.Value ?? string.Empty;
            msiPropertyOption.Value = xmlMsiPropertyOption.InnerText;

            return msiPropertyOption;
        }

        /// <summary>
        /// Adds one entry per node in the list, including non-element nodes; a null list gives an
        /// empty list.
        /// </summary>
        public static List<MsiPropertyOption> GetMsiPropertyOptions(XmlNodeList optionValueNodes)
        { 
            var msiPropertyOptions = new List<MsiPropertyOption>();
            
            if (optionValueNodes == null)
            {
                return msiPropertyOptions;
            }

            foreach (XmlNode optionValueNode in optionValueNodes)
            {
                var msiPropertyOption = GetMsiPropertyOption(optionValueNode);
                msiPropertyOptions.Add(msiPropertyOption);
            }

            return msiPropertyOptions;
        }
    }
}
