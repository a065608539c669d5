using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ObviLix.Models;

namespace ObviLix.Controls
{
    /// <summary>
    /// Items are added by hand rather than through ItemsSource, so containers can be fetched right
    /// after each add and nested nodes built under them.
    /// </summary>
    public class MsiPackageTreeView : TreeView
    {
        public List<MsiPackage> MsiPackages
        {
            get { return (List<MsiPackage>)GetValue(MsiPackagesProperty); }
            set { SetValue(MsiPackagesProperty, value); }
        }

        public bool IsSourceInstaller
        {
            get { return (bool) GetValue(IsSourceInstallerProperty); }
            set { SetValue(IsSourceInstallerProperty, value); }
        }

        public List<TreeMsiPackage> TreeMsiPackages = new List<TreeMsiPackage>();

        public static DependencyProperty MsiPackagesProperty =
            DependencyProperty.Register("MsiPackages", typeof(List<MsiPackage>), typeof(MsiPackageTreeView)
                , new PropertyMetadata(OnMsiPackagesChanged));

        public static DependencyProperty IsSourceInstallerProperty =
            DependencyProperty.Register("IsSourceInstaller", typeof(bool), typeof(MsiPackageTreeView));

        public MsiPackageTreeView()
        {
            // Rebuilds the displayed tree from the existing TreeMsiPackages without parsing again,
            // so the user's check states are kept.
            SourceUpdated += OnSourceUpdated;
        }

        private void OnSourceUpdated(object sender, DataTransferEventArgs dataTransferEventArgs)
        {
            ParseToTree();
        }

        private static void OnMsiPackagesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MsiPackageTreeView)) return;
            var msiPackgesList = (MsiPackageTreeView) sender;

            // The tree is built only once. Later changes to MsiPackages are ignored while any
            // items are shown.
            if (msiPackgesList.Items.Count > 0) return;
            msiPackgesList.ParsePackageToTreePackage();
            msiPackgesList.ParseToTree();
        }

        private void ParseToTree()
        {
            if (TreeMsiPackages == null) return;

            Items.Clear();
            foreach (var treeMsiPackage in TreeMsiPackages)
            {
                Items.Add(treeMsiPackage);
                // The container may be null this soon after Add. In that case the package's
                // features and sub-packages are not added under it.
                var rootNode = (TreeViewItem)ItemContainerGenerator.ContainerFromItem(treeMsiPackage);
                if (rootNode != null)
                {
                    rootNode.IsExpanded = true;
                    rootNode.UpdateLayout();

                    foreach (var packageFeatures in treeMsiPackage.TreeMsiFeatures)
                    {
                        CreateFeatureTreeNodes(rootNode, packageFeatures);
                    }

                    foreach (var subPackage in treeMsiPackage.TreeSubPackages)
                    {
                        CreatePackageTreeNodes(rootNode, subPackage);
                    }
                }
            }
        }

        private void ParsePackageToTreePackage()
        {
            TreeMsiPackages = new List<TreeMsiPackage>();

            // Main packages come first. The sort is stable, so the other packages keep their
            // order.
            foreach (var msiPackage in MsiPackages.OrderByDescending(p => p.IsMainPackage))
            {
                var parsedTreePackage = TreeMsiPackage.GetTreePackage(msiPackage);
                TreeMsiPackages.Add(parsedTreePackage);
            }

            if (IsSourceInstaller)
            {
                // if all packages are unchecked, check all packages because of install
                if (TreeMsiPackages.TrueForAll(tp => !tp.IsChecked))
                {
                    // The setter pushes this down, so each package also checks and enables all its
                    // sub-packages and features.
                    TreeMsiPackages.ForEach(tp => { tp.IsChecked = true; });
                }

                foreach (var treeMsiPackage in TreeMsiPackages)
                {
                    ExposeConfigurationOfPackage(treeMsiPackage);
                }
            }
            else
            {
                foreach (var treeMsiPackage in TreeMsiPackages)
                {
                    // Disabling a package that is not installed also unchecks and disables
                    // everything beneath it, which sets those requested states to Absent.
                    DisableNotInstalledComponents(treeMsiPackage);
                }
            }
        }

        private static void CreatePackageTreeNodes(TreeViewItem rootNode, TreeMsiPackage package)
        {
            rootNode.Items.Add(package);
            rootNode.IsExpanded = true;
            // Expanding and then updating the layout is what creates the child container fetched
            // next.
            rootNode.UpdateLayout();

            var parentPackageTreeViewItem = (TreeViewItem) rootNode.ItemContainerGenerator.ContainerFromItem(package);

            foreach (var packageFeature in package.TreeMsiFeatures)
            {
                CreateFeatureTreeNodes(parentPackageTreeViewItem, packageFeature);
            }

            foreach (var subPackage in package.TreeSubPackages)
            {
                CreatePackageTreeNodes(parentPackageTreeViewItem, subPackage);
            }
        }

        private static void CreateFeatureTreeNodes(TreeViewItem rootNode, TreeMsiFeature feature)
        {
            rootNode.Items.Add(feature);
            rootNode.IsExpanded = true;
            rootNode.UpdateLayout();

            var parentTreeViewItem = (TreeViewItem) rootNode.ItemContainerGenerator.ContainerFromItem(feature);
            foreach (var subFeature in feature.TreeSubFeatures)
            {
                CreateFeatureTreeNodes(parentTreeViewItem, subFeature);
            }
        }

        private static void DisableNotInstalledComponents(TreeMsiPackage treeMsiPackage)
        {
            if (treeMsiPackage.CurrentState == PackageState.Absent)
                treeMsiPackage.IsEnabled = false;
            foreach (var subPackage in treeMsiPackage.TreeSubPackages)
            {
                DisableNotInstalledComponents(subPackage);
            }
        }

        private static void ExposeConfigurationOfPackage(TreeMsiPackage treeMsiPackage)
        {
            if (treeMsiPackage.HasConfigurableParameters && treeMsiPackage.IsEnabled)
                treeMsiPackage.ExposeConfiguration = treeMsiPackage.CurrentState != PackageState.Present;

            foreach (var subPackage in treeMsiPackage.TreeSubPackages)
            {
                ExposeConfigurationOfPackage(subPackage);
            }
        }
    }
}
