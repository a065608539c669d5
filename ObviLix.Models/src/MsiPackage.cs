/*
 * Package model built in two steps. GetMsiPackage fills it from a manifest node, then
 * SetExtendedConfigValues applies a config node. MsiFeatures and SubPackages are filled by
 * MsiBundle, while MsiProperties and LaunchConditions are filled by MsiExtractor. GetConfigXmlNode
 * writes the Id and Parent back out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace ObviLix.Models
{
    public class MsiPackage : MsiEntity
    {
        /// <summary>
        /// Reassigned as a whole by the extractor and by SetExtendedConfigValues, never merged.
        /// </summary>
        public List<MsiProperty> MsiProperties = new List<MsiProperty>();
        public List<MsiFeature> MsiFeatures = new List<MsiFeature>();
        public List<MsiPackage> SubPackages = new List<MsiPackage>();
        public List<MsiLaunchCondition> LaunchConditions = new List<MsiLaunchCondition>();
        public string PackageId { get; set; }
        public string Vital { get; set; }
        public string DisplayName { get; set; }
        public string DownloadSize { get; set; }
        public string PackageSize { get; set; }
        public string InstalledSize { get; set; }
        public string PackageType { get; set; }
        public string Permanent { get; set; }
        public string LogPathVariable { get; set; }
        public string RollbackLogPathVariable { get; set; }
        public string Compressed { get; set; }
        public string DisplayInternalUI { get; set; }
        public string ProductCode { get; set; }
        public string UpgradeCode { get; set; }
        public string Version { get; set; }
        public string Cache { get; set; }
        public string Parent { get; set; }
        public bool ShowRequirementReport { get; set; }

        public PackageState CurrentState{ get; set; }

        public RequestState RequestedState { get; set; }


        /// <summary>
        /// True when at least one property is configurable.
        /// </summary>
        public bool HasConfigurableParameters => MsiProperties.Count((p) => p.IsConfigurable) > 0;

        public bool IsMainPackage { get; set; }
        public string IqReportPath { get; set; }

        public static MsiPackage GetMsiPackage(XmlNode xmlPackageNode)
        {
            var msiPackage = new MsiPackage();
            if (xmlPackageNode?.Attributes != null)
            {
                // The manifest's Package attribute maps to PackageId, because the names differ.
                if (xmlPackageNode.Attributes["Package"] != null)
                {
                    msiPackage.PackageId = xmlPackageNode.Attributes["Package"].Value;
                }

                foreach (XmlAttribute xmlPackageNodeAttr in xmlPackageNode.Attributes)
                {
                    msiPackage.SetProperty(xmlPackageNodeAttr.Name, xmlPackageNodeAttr.Value);
                }
            }
            return msiPackage;
        }

        public void SetExtendedConfigValues(XmlNode xmlPackageNode)
        {
            // A null node or one without attributes is a no-op, so IsMainPackage stays false for
            // that package.
            if ((xmlPackageNode?.Attributes == null)) return;
            // Any package with a config node becomes a main package, which AllPackagesDisabled
            // relies on.
            IsMainPackage = true;
            Parent = xmlPackageNode.Attributes["Parent"] == null ? string.Empty : xmlPackageNode.Attributes["Parent"].Value;
            ShowRequirementReport = false;
            if (MsiProperties.Any(x => x.Name.Contains("CIF.REQ.")))
            {
                // Accepts only "1" or "true" in any case. Unlike SkipPackageSelection, "yes" is
                // not accepted.
                ShowRequirementReport = xmlPackageNode.Attributes["ShowRequirementReport"] != null && (xmlPackageNode.Attributes["ShowRequirementReport"].Value == "1" || xmlPackageNode.Attributes["ShowRequirementReport"].Value.ToLower() == "true");
            }
            // The config child nodes replace the extracted property list entirely.
            MsiProperties = SetMsiProperties(xmlPackageNode.ChildNodes);
        }

        public List<MsiProperty> SetMsiProperties(XmlNodeList xmlMsiProperties)
        {
            var msiPackageProperties = new List<MsiProperty>();
            if (xmlMsiProperties == null)
            {
                return msiPackageProperties;
            }
            // Each child node becomes one property, in document order.
            foreach (XmlNode xmlMsiPackageProperty in xmlMsiProperties)
            {
                msiPackageProperties.Add(MsiProperty.GetMsiProperty(xmlMsiPackageProperty));
            }
            return msiPackageProperties;
        }

        public static List<MsiPackage> GetMsiPackages(XmlNodeList xmlPackageNodes)
        {
            var msiPackages = new List<MsiPackage>();
            foreach (var packageXmlNode in xmlPackageNodes)
            {
                var msiPackage = GetMsiPackage((XmlNode) packageXmlNode);

                msiPackages.Add(msiPackage);
            }
            return msiPackages;
        }

        public XmlNode GetConfigXmlNode(XmlDocument xmlDocument)
        {
            // The element is not appended to the document, so the caller must insert it.
            XmlNode xmlElement = xmlDocument.CreateElement("MsiPackage");

            var xmlPackageIdAttribute = xmlDocument.CreateAttribute("Id");
            xmlPackageIdAttribute.Value = this.PackageId;
            xmlElement.Attributes?.Append(xmlPackageIdAttribute);

            // Parent is written only when it is non-blank, so top-level packages carry just the
            // Id.
            if (this.Parent != null && this.Parent.Trim().Length > 0)
            {
                var xmlPackageParentAttribute = xmlDocument.CreateAttribute("Parent");
                xmlPackageParentAttribute.Value = this.Parent;
                xmlElement.Attributes?.Append(xmlPackageParentAttribute);
            }

            return xmlElement;
        }
    }
}
