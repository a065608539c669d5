/*
 * Feature model read from the attributes of an XML node. SubFeatures and the tree links are filled
 * later by MsiBundle.BuildBundleComponentsStructure, which matches Parent together with PackageId.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace ObviLix.Models
{
    public class MsiFeature: MsiEntity
    {
        /// <summary>
        /// Filled only by the bundle's structure build, never by the parsing here.
        /// </summary>
        public List<MsiFeature> SubFeatures = new List<MsiFeature>();
        public string PackageId { get; set; }
        public string FeatureId { get; set; }

        public string Size { get; set; }
        public string Parent { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Display { get; set; }
        public string Level { get; set; }
        public string Directory { get; set; }
        public string Attributes { get; set; }
        public FeatureState CurrentState { get; set; }
        public FeatureState RequestedState { get; set; }

        public static MsiFeature GetMsiFeature(XmlNode xmlFeatureNode)
        {
            var msiFeature = new MsiFeature();
            if (xmlFeatureNode?.Attributes != null)
            {
                // The Package and Feature attributes map to differently named properties, so they
                // are copied by hand. All other attributes go through SetProperty by exact name.
                if (xmlFeatureNode.Attributes["Package"] != null)
                {
                    msiFeature.PackageId = xmlFeatureNode.Attributes["Package"].Value;
                }
                if (xmlFeatureNode.Attributes["Feature"] != null)
                {
                    msiFeature.FeatureId = xmlFeatureNode.Attributes["Feature"].Value;
                }

                foreach (XmlAttribute xmlFeatureNodeAttr in xmlFeatureNode.Attributes)
                {
                    msiFeature.SetProperty(xmlFeatureNodeAttr.Name, xmlFeatureNodeAttr.Value);
                }
            }
            return msiFeature;
        }

        public static List<MsiFeature> GetMsiFeatures(XmlNodeList xmlFeatureNodes)
        {
            var msiFeatures = new List<MsiFeature>();
            // One feature is created per node and the order is kept. A node without attributes
            // yields a feature with nothing set.
            foreach (var featureXmlNode in xmlFeatureNodes)
            {
                var msiFeature = GetMsiFeature((XmlNode) featureXmlNode);

                msiFeatures.Add(msiFeature);
            }
            return msiFeatures;
        }
    }
}
