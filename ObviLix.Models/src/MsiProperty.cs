/*
 * Converts MSI property definitions between three sources (XML configuration nodes, rows of a
 * bootstrapper data table, and a flat list of query strings) and writes them back out as XML
 * elements. The XML reader fills Name and Value, then hands the same node to
 * SetExtendedConfigValues, which fills the UI-related attributes and builds SubValues from the
 * node's children through MsiPropertyOption. The data-table and string-list readers only set Name
 * and Value, so their results keep IsConfigurable false and SubValues null. GetConfigXmlNode
 * writes back the attribute names the XML reader looks for.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace ObviLix.Models
{
    /// <summary>
    /// An Msi Configuration Property definition
    /// </summary>
    public class MsiProperty
    {
        /// <summary>
        /// Doubles as the column name read for Name in GetMsiProperty(DataRow).
        /// </summary>
        public const string TableName = "Property";
        
        /// <summary>
        /// Msi Property Name attribute
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Msi Property Value.
        /// </summary>
        public string Value { get; set; }

        #region Extended Attributes

        /// <summary>
        /// True for Msi Properties with any extended attributes defined.
        /// </summary>
        public bool IsConfigurable { get; set; }
      
        /// <summary>
        /// Label used to by the UI 
        /// </summary>
        public string InputLabel { get; set; }
      
        /// <summary>
        /// Type of input validation performed.
        /// </summary>
        public string Validator { get; set; }
      
        /// <summary>
        /// UI input type.
        /// </summary>
        public string Type { get; set; }
      
        /// <summary>
        /// Msi Property <see cref="MsiPropertyOption"/>
        /// </summary>
        public List<MsiPropertyOption> SubValues { get; set; }

        #endregion

        /// <summary>
        /// Builds a property from an XML node, turning each missing attribute into an empty string.
        /// A null node, or one without an attribute collection, yields a property whose fields all
        /// stay unset.
        /// </summary>
        public static MsiProperty GetMsiProperty(XmlNode xmlNode)
        {
            var msiProperty = new MsiProperty();

            if (xmlNode?.Attributes == null)
            {
                return msiProperty;
            }

            msiProperty.Name = xmlNode.Attributes["Name"] == null
                ? string.Empty
                : xmlNode.Attributes["Name"].Value;
            
            msiProperty.Value = xmlNode.Attributes["Value"] == null
                ? string.Empty
                : xmlNode.Attributes["Value"].Value;

            // Because the attribute collection is known to be non-null here, every property parsed
            // this way ends up with IsConfigurable true.
            msiProperty.SetExtendedConfigValues(xmlNode);

            return msiProperty;
        }

        /// <summary>
        /// Returns the a named entity from the database.
        /// </summary>
        /// <param name="dataRow">Bootstrapper database row</param>
        public static MsiProperty GetMsiProperty(DataRow dataRow)
        {
            // Name comes from the "Property" column (TableName), not from a column called "Name".
            return new MsiProperty
                {
                    Name = dataRow[TableName].ToString(),
                    Value = dataRow["Value"].ToString()
                };
        }

        /// <summary>
        /// Return a collection of MsiProperty definitions for a given table.
        /// </summary>
        /// <param name="dataTable">Bootsrapper database table</param>
        public static List<MsiProperty> GetMsiProperties(DataTable dataTable)
        {
            var msiProperties = new List<MsiProperty>();

            foreach (DataRow dataRow in dataTable.Rows)
            {
                msiProperties.Add(MsiProperty.GetMsiProperty(dataRow));
            }

            return msiProperties;
        }

        /// <summary>
        /// Reads the list as alternating name/value entries, so it expects an even count; for
        /// example ["A","1","B","2"] yields A=1 and B=2.
        /// </summary>
        public static List<MsiProperty> GetMsiProperties(IList<string> queryResults)
        {
            var msiProperties = new List<MsiProperty>();

            var resultsEnumerator = 0;
            while (resultsEnumerator < queryResults.Count)
            {
                // Initializers run in order, so Name takes the entry at the current index and
                // Value the one after it, advancing the index by two on each pass.
                var msiProperty = new MsiProperty
                    {
                        Name = queryResults[resultsEnumerator++], 
                        Value = queryResults[resultsEnumerator++]
                    };

                msiProperties.Add(msiProperty);
            }

            return msiProperties;
        }

        #region Extended Methods

        /// <summary>
        /// Sets the UI attributes from the node, using empty strings for missing ones, and replaces
        /// SubValues with one option per child node. A null node, or one without attributes, leaves
        /// every field unchanged.
        /// </summary>
        public void SetExtendedConfigValues(XmlNode msiPropertyNode)
        {
            if (msiPropertyNode?.Attributes == null)
            {
                return;
            }

            IsConfigurable = true;

            InputLabel = msiPropertyNode.Attributes["InputLabel"]== null
                ? string.Empty
                : msiPropertyNode.Attributes["InputLabel"].Value;

            Validator = msiPropertyNode.Attributes["Validator"] == null
                ? string.Empty
                : msiPropertyNode.Attributes["Validator"].Value;

            Type = msiPropertyNode.Attributes["Type"] == null
                ? string.Empty
                : msiPropertyNode.Attributes["Type"].Value;

            SubValues = MsiPropertyOption.GetMsiPropertyOptions(msiPropertyNode.ChildNodes);
        }

        /// <summary>
        /// Writes Name, Value, InputLabel, Validator and Type as attributes; SubValues and
        /// IsConfigurable are not written.
        /// </summary>
        public XmlNode GetConfigXmlNode(XmlDocument xmlDocument)
        {
            var msiNameAttribute = xmlDocument.CreateAttribute("Name");
            msiNameAttribute.Value = Name;

            var msiValueAttribute = xmlDocument.CreateAttribute("Value");
            msiValueAttribute.Value = Value;

            var inputLabelAttribute = xmlDocument.CreateAttribute("InputLabel");
            inputLabelAttribute.Value = InputLabel;

            var validatorAttribute = xmlDocument.CreateAttribute("Validator");
            validatorAttribute.Value = Validator;

            var typeAttribute = xmlDocument.CreateAttribute("Type");
            typeAttribute.Value = Type;

            // CreateElement does not insert the element into the document, so the caller must
            // append the returned node itself.
            var bootstrapperMsiProperty = xmlDocument.CreateElement("MsiProperty");
            bootstrapperMsiProperty.Attributes.Append(msiNameAttribute);
            bootstrapperMsiProperty.Attributes.Append(msiValueAttribute);
            bootstrapperMsiProperty.Attributes.Append(inputLabelAttribute);
            bootstrapperMsiProperty.Attributes.Append(validatorAttribute);
            bootstrapperMsiProperty.Attributes.Append(typeAttribute);

            return bootstrapperMsiProperty;
        }
        #endregion
    }
}
