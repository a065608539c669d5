using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ObviLix.Models;

namespace ObviLix.Controls
{
    /// <summary>
    /// Copy of an MsiPackage for the tree. Every selection is written both here and to
    /// OriginalMsiPackageReference, so the original package objects carry the choice.
    /// </summary>
    public class TreeMsiPackage : MsiPackage
    {
        private bool _isChecked;
        private bool _isEnabled = true;
        public MsiPackage OriginalMsiPackageReference { get; set; }
        public List<TreeMsiPackage> TreeSubPackages { get; set; } = new List<TreeMsiPackage>();
        public List<TreeMsiFeature> TreeMsiFeatures { get; set; } = new List<TreeMsiFeature>();
        public bool IsVisible { get; set; } = true;
        public bool AllFeaturesUnchecked => TreeMsiFeatures.TrueForAll(tf => !tf.IsChecked);

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                RequestedState = value ? RequestState.Present : RequestState.Absent;
                // OriginalMsiPackageReference must be set before IsChecked is first assigned, or
                // this throws. GetTreePackage sets it in the initializer before that happens.
                OriginalMsiPackageReference.RequestedState = value ? RequestState.Present : RequestState.Absent;

                // Children change before _isChecked does. When unchecking clears the last feature,
                // the feature unchecks this package again through this setter while it still reads
                // as checked. The nested call only repeats the same changes.
                PropagatePackageState(value);
                PropagateFeatureState(value);
                _isChecked = value;
            }
        }

        /// <summary>
        /// Enabling re-checks and enables all children, whatever their earlier state. Disabling
        /// unchecks and disables them.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;

                PropagatePackageState(value);
                PropagateFeatureState(value);
                _isEnabled = value;
            }
        }

        public bool ExposeConfiguration { get; set; }

        private void PropagatePackageState(bool isChecked)
        {
            TreeSubPackages
                .ForEach(subPackage =>
                {
                    subPackage.IsChecked = isChecked;
                    // A sub-package is enabled only while its parent is checked.
                    subPackage.IsEnabled = isChecked;
                });
        }

        private void PropagateFeatureState(bool isChecked)
        {
            TreeMsiFeatures
                .ForEach(msiFeature =>
                {
                    msiFeature.IsChecked = isChecked;
                    msiFeature.IsEnabled = isChecked;
                });
        }

        public static TreeMsiPackage GetTreePackage(MsiPackage msiPackage)
        {
            var resultTreeMsiPackage = new TreeMsiPackage
            {
                OriginalMsiPackageReference = msiPackage,
                PackageId = msiPackage.PackageId,
                Vital = msiPackage.Vital,
                DisplayName = msiPackage.DisplayName,
                DownloadSize = msiPackage.DownloadSize,
                PackageSize = msiPackage.PackageSize,
                InstalledSize = msiPackage.InstalledSize,
                PackageType = msiPackage.PackageType,
                Permanent = msiPackage.Permanent,
                LogPathVariable = msiPackage.LogPathVariable,
                RollbackLogPathVariable = msiPackage.RollbackLogPathVariable,
                Compressed = msiPackage.Compressed,
                DisplayInternalUI = msiPackage.DisplayInternalUI,
                ProductCode = msiPackage.ProductCode,
                UpgradeCode = msiPackage.UpgradeCode,
                Version = msiPackage.Version,
                Cache = msiPackage.Cache,
                CurrentState = msiPackage.CurrentState,
                MsiProperties = msiPackage.MsiProperties,
                IsMainPackage = msiPackage.IsMainPackage
            };

            // This is set before any sub-packages or features are attached, so it does not spread.
            // Each child keeps the state it gets from its own CurrentState. When the state is
            // false this is a no-op, and RequestedState is left unset.
            resultTreeMsiPackage.IsChecked = resultTreeMsiPackage.CurrentState == PackageState.Present;
            resultTreeMsiPackage.IsVisible = msiPackage.IsMainPackage;

            foreach (var subPackage in msiPackage.SubPackages)
            {
                var parsedSubPackage = GetTreePackage(subPackage);
                resultTreeMsiPackage.TreeSubPackages.Add(parsedSubPackage);
            }

            foreach (var msiFeature in msiPackage.MsiFeatures)
            {
                var parsedTreeMsiFeature = TreeMsiFeature.GetTreeFeature(msiFeature);
                // Only top-level features get a parent package. Sub-features have none, so
                // unchecking them never unchecks the package.
                parsedTreeMsiFeature.ParentTreeMsiPackage = resultTreeMsiPackage;
                resultTreeMsiPackage.TreeMsiFeatures.Add(parsedTreeMsiFeature);
            }

            return resultTreeMsiPackage;
        }
    }

    public class TreeMsiFeature : MsiFeature
    {
        private bool _isChecked;
        private bool _isEnabled = true;

        public List<TreeMsiFeature> TreeSubFeatures { get; set; } = new List<TreeMsiFeature>();
        public TreeMsiPackage ParentTreeMsiPackage { get; set; }
        public MsiFeature OriginalMsiFeatureReference { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;

                PropagateFeatureState(value);
                _isEnabled = value;
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;

                RequestedState = value ? FeatureState.Local : FeatureState.Absent;
                // OriginalMsiFeatureReference must be set first, as GetTreeFeature does in its
                // initializer.
                OriginalMsiFeatureReference.RequestedState = value ? FeatureState.Local : FeatureState.Absent;

                PropagateFeatureState(value);
                _isChecked = value;
                // Only unchecking is passed upward. Checking a feature never re-checks its
                // package.
                if (!_isChecked) CheckParentPackageFeatures();
            }
        }

        private void PropagateFeatureState(bool isChecked)
        {
            TreeSubFeatures
                .ForEach(msiFeature =>
                {
                    msiFeature.IsChecked = isChecked;
                    msiFeature.IsEnabled = isChecked;
                });
        }

        private void CheckParentPackageFeatures()
        {
            // A package with no top-level features counts as all unchecked.
            if ((ParentTreeMsiPackage != null) && ParentTreeMsiPackage.IsChecked && ParentTreeMsiPackage.AllFeaturesUnchecked)
            {
                ParentTreeMsiPackage.IsChecked = false;
            }
        }

        public static TreeMsiFeature GetTreeFeature(MsiFeature msiFeature)
        {
            var resultTreeMsiFeature = new TreeMsiFeature
            {
                OriginalMsiFeatureReference = msiFeature,
                PackageId = msiFeature.PackageId,
                FeatureId = msiFeature.FeatureId,
                Size = msiFeature.Size,
                Parent = msiFeature.Parent,
                Title = msiFeature.Title,
                Description = msiFeature.Description,
                Display = msiFeature.Display,
                Level = msiFeature.Level,
                Directory = msiFeature.Directory,
                Attributes = msiFeature.Attributes,
                CurrentState = msiFeature.CurrentState,
            };

            // Only Local counts as installed. Any other state starts unchecked. This runs before
            // sub-features are attached, so nothing spreads.
            if (resultTreeMsiFeature.CurrentState == FeatureState.Local)
                resultTreeMsiFeature.IsChecked = true;

            foreach (var subFeature in msiFeature.SubFeatures)
            {
                var parsedTreeFeature = GetTreeFeature(subFeature);
                resultTreeMsiFeature.TreeSubFeatures.Add(parsedTreeFeature);
            }

            return resultTreeMsiFeature;
        }
    }
}
