/*
 * Row from an MSI LaunchCondition table, enriched with extra values taken from MSI properties
 * whose names are built from the condition text.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ObviLix.Models
{
    public class MsiLaunchCondition 
    {
        public const string TableName = "LaunchCondition";
        public string Condition { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string System { get; set; }
        public string Requirement { get; set; }
        public string Status { get; set; }
        public string Reason { get; set; }

        /// <summary>
        /// Only Condition and Description come from the table. The other fields stay null until
        /// SetExtendedProperties runs.
        /// </summary>
        public static MsiLaunchCondition GetLaunchCondition(DataRow dataRow)
        {
            return new MsiLaunchCondition
            {
                Condition = dataRow["Condition"].ToString(),
                Description = dataRow["Description"].ToString()
            };
        }

        public static List<MsiLaunchCondition> GetLaunchConditions(DataTable dataTable)
        {
            var msiLaunchConditions = new List<MsiLaunchCondition>();

            // An empty or column-less table yields an empty list.
            foreach (DataRow row in dataTable.Rows)
            {
                msiLaunchConditions.Add(GetLaunchCondition(row));
            }

            return msiLaunchConditions;
        }

        /// <summary>
        /// For a condition text C, Type, System, Requirement and Reason are read from properties
        /// named "C.TYPE", "C.SYSTEM", "C.REQUIREMENT" and "C.REASON". Status is read from the
        /// property named exactly C. Matches are case-sensitive, and missing properties give empty
        /// strings.
        /// </summary>
        public void SetExtendedProperties(List<MsiProperty> msiProperties)
        {
            // Pre-filters to names containing the condition, which narrows the four suffix lookups
            // that follow.
            var conditionProperties = msiProperties.Where(x => x.Name.Contains(Condition));

            Type = conditionProperties.FirstOrDefault(x => x.Name.Equals($"{Condition}.{"Type".ToUpper()}"))?.Value ?? "";
            System = conditionProperties.FirstOrDefault(x => x.Name.Equals($"{Condition}.{"System".ToUpper()}"))?.Value ?? "";
            Requirement = conditionProperties.FirstOrDefault(x => x.Name.Equals($"{Condition}.{"Requirement".ToUpper()}"))?.Value ?? "";
            Reason = conditionProperties.FirstOrDefault(x => x.Name.Equals($"{Condition}.{"Reason".ToUpper()}"))?.Value ?? "";
            Status = msiProperties.FirstOrDefault(x => x.Name.Equals(Condition))?.Value ?? "";
        }
    }
}
