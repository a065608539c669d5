/*
 * Bundle model whose scalar values come from XML attributes through the reflection-based
 * SetProperty. The flat lists AllMsiPackages and AllMsiFeatures must be filled first.
 * BuildBundleComponentsStructure then links them into trees by their Parent ids and copies the
 * top-level packages into MsiPackages. AllPackagesDisabled and SetIqReportPaths read MsiPackages,
 * so they only see packages after that build step has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace ObviLix.Models
{
    public class MsiBundle : MsiEntity
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string LogPathVariable { get; set; }
        public string Compressed { get; set; }
        public string UpgradeCode { get; set; }
        public string PerMachine { get; set; }

        /// <summary>
        /// MsiPackages holds only top-level packages, while AllMsiPackages holds every package,
        /// including sub-packages.
        /// </summary>
        public List<MsiPackage> MsiPackages = new List<MsiPackage>();
        public List<MsiPackage> AllMsiPackages = new List<MsiPackage>();
        public List<MsiFeature> AllMsiFeatures = new List<MsiFeature>();

        public bool SkipPackageSelection { get; set; }

        /// <summary>
        /// True when every main top-level package is requested Absent. It is also true when there
        /// are no main packages, because All returns true on an empty sequence.
        /// </summary>
        public bool AllPackagesDisabled => MsiPackages.Where(p => p.IsMainPackage).All(msiPackage => msiPackage.RequestedState == RequestState.Absent);

        public void MarkEverythingToInstall()
        {
            // Covers sub-packages too, because it walks the flat list and not MsiPackages.
            AllMsiPackages.ForEach(x => x.RequestedState = RequestState.Present);
        }

        public static MsiBundle GetMsiBundle(XmlNode xmlBundleNode)
        {
            var  msiBundle = new MsiBundle();
            // A null node, or one without attributes, yields a bundle with default values.
            // Attributes that match no property name are ignored.
            if (xmlBundleNode?.Attributes != null)
            {
                foreach(XmlAttribute xmlBundleNodeAttr in xmlBundleNode.Attributes)
                {
                    msiBundle.SetProperty(xmlBundleNodeAttr.Name, xmlBundleNodeAttr.Value);
                }
            }
            return msiBundle;
        }

        public XmlNode GetConfigXmlNode(XmlDocument xmlDocument)
        {
            // Returns a bare element with no attributes. It is not attached to the document, so
            // the caller must append it.
            return xmlDocument.CreateElement("MsiBundle");
        }

        /// <summary>
        /// Appends to existing lists without clearing them, so a second call adds duplicate
        /// children and duplicate top-level packages.
        /// </summary>
        public void BuildBundleComponentsStructure()
        {
            //Build Features Structure
            foreach (var subFeature in AllMsiFeatures.Where(f=>!string.IsNullOrEmpty(f.Parent)).ToList())
            {
                // A sub-feature is matched on both PackageId and FeatureId, since the same feature
                // id can occur in different packages. A sub-feature whose parent is not found is
                // silently left out of the tree.
                var rootFeature = AllMsiFeatures.FirstOrDefault(
                    f => f.PackageId == subFeature.PackageId && f.FeatureId == subFeature.Parent);
                rootFeature?.SubFeatures.Add(subFeature);
            }

            foreach (var rootFeature in AllMsiFeatures.Where(f => string.IsNullOrEmpty(f.Parent)).ToList())
            {
                // Root features attach to the first package with the same PackageId. A feature
                // whose package is not found is dropped.
                var package = AllMsiPackages.FirstOrDefault(p => p.PackageId == rootFeature.PackageId);
                package?.MsiFeatures.Add(rootFeature);
            }

            //Build Packages Structure
            foreach (var subPackage in AllMsiPackages.Where(f => !string.IsNullOrEmpty(f.Parent)).ToList())
            {
                // Package parents are matched on PackageId only, and an unmatched sub-package
                // stays only in AllMsiPackages.
                var rootPackage = AllMsiPackages.FirstOrDefault(p => p.PackageId == subPackage.Parent);
                rootPackage?.SubPackages.Add(subPackage);
            }

            foreach (var package in AllMsiPackages.Where(f => string.IsNullOrEmpty(f.Parent)).ToList())
            {
                // Top-level packages keep their order from AllMsiPackages.
                MsiPackages.Add(package);
            }
        }

        public string GetPackageName(string packageId)
        {
            var packageEntry = AllMsiPackages.FirstOrDefault(p => p.PackageId == packageId);
            if (packageEntry == null)
            {
                // Falls back to the id itself, so the caller always gets something to show.
                return packageId;
            }

            return packageEntry.DisplayName;
        }

        public void SetExtendedOptions(XmlNode msiBundleNode)
        {
            if (msiBundleNode.Attributes == null) return;
            var xmlAttribute = msiBundleNode.Attributes["SkipPackageSelection"];
            string[] acceptedValues = { "true", "yes", "1" };
            // The check ignores case and accepts "true", "yes" or "1", so "Yes" gives true. A
            // missing attribute gives false.
            SkipPackageSelection = acceptedValues.Any(v => v == xmlAttribute?.Value.ToLower());
        }

        public void SetIqReportPaths()
        {
            foreach (var p in MsiPackages)
            {
                try
                {
                    // Spaces are removed from the display name and the version is appended, so "My
                    // App" at version "1.2" becomes "MyApp_1.2" under the WOW6432Node path of the
                    // 64-bit view.
                    var keyName = "Software\\WOW6432Node\\Brimerel\\Installer\\" + p.DisplayName.Replace(" ", "") + "_" +
                                   p.Version;

                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(keyName ?? "");

                    // A missing key leaves IqReportPath unchanged. A missing value sets it to
                    // null.
                    if (key != null) p.IqReportPath = (string)key.GetValue("IQREPORTPATH");
                }
                catch
                {
                }
            }
        }
    }
}
