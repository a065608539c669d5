/*
 * Unpacks a bundle into a temp working folder with the WiX Unbinder and opens each extracted MSI.
 * It reads the Property and LaunchCondition tables into DataTables and may run a custom action to
 * evaluate requirement properties. It then attaches the properties and conditions to the package
 * whose DisplayName equals the MSI's ProductName. The working folder is shared static state that
 * is deleted after each run, so concurrent runs would interfere with each other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using Microsoft.Tools.WindowsInstallerXml;

namespace ObviLix.Models
{
    public class MsiExtractor
    {
        /// <summary>
        /// GetTempPath ends with a separator, so this yields the CustomInstaller folder directly
        /// under the temp directory.
        /// </summary>
        public static readonly string WorkingDir = Path.GetTempPath() + "CustomInstaller";
        public const string MsiExtractionFolder = "AttachedContainer";

        public static void GetPackageParameters(string bundlePath, List<MsiPackage> allBundledPackages)
        {
            try
            {
                // The unbound MSIs are expected in the AttachedContainer subfolder of the working
                // directory.
                ExtractBundle(bundlePath, WorkingDir);
                var msiPackagePaths =
                    Directory.GetFiles(WorkingDir + "\\" + MsiExtractionFolder, "*.msi").ToList();

                // Only packages typed "msi" in any case are matched. A null PackageType throws
                // here.
                SetMsiPackageProperties(
                    allBundledPackages.Where(p => p.PackageType.ToLower() == "msi").ToList(), msiPackagePaths);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
            finally
            {
                // The folder is removed even on failure. If the delete throws, that exception
                // replaces the original one.
                DeleteExtractorWorkingDir();
            }
        }

        private static void SetMsiPackageProperties(List<MsiPackage> msiPackages, List<string> msiPackagePaths)
        {
            foreach (var msiPackagePath in msiPackagePaths)
            {
                List<MsiProperty> msiPackageProperties;
                List<MsiLaunchCondition> msiPackageLaunchConditions;
                // Transact mode opens the database for changes, which are discarded unless
                // committed.
                using (var msi = new InstallPackage(msiPackagePath, DatabaseOpenMode.Transact) { WorkingDirectory = msiPackagePath })
                {

                    msiPackageProperties = MsiProperty.GetMsiProperties(GetMsiPackageTable(msi, "Property"));
                    msiPackageLaunchConditions = MsiLaunchCondition.GetLaunchConditions(GetMsiPackageTable(msi, "LaunchCondition"));

                    // Properties whose names contain "CIF.REQ." are requirement values. The action
                    // runs only when one exists, and it overwrites their values from the session.
                    if (msiPackageProperties.Any(x => x.Name.Contains("CIF.REQ.")))
                    {
                        ExecuteAction(msi, "CheckInstallationRequirements", msiPackageProperties.Where(p => p.Name.Contains("CIF.REQ.")).ToList());
                    }

                    msi.Close();
                }

                // Launch conditions are enriched only after the properties are final, since they
                // read the evaluated requirement values.
                foreach (var msiLaunchCondition in msiPackageLaunchConditions)
                {
                    msiLaunchCondition.SetExtendedProperties(msiPackageProperties);
                }

                var msiProductName = msiPackageProperties.FirstOrDefault(p => p.Name == "ProductName");
                // The first package whose DisplayName equals the MSI's ProductName wins. MSIs that
                // match no package are read and then discarded.
                var matchedMsiPackage =
                    msiPackages.FirstOrDefault(package => package.DisplayName == msiProductName?.Value);
                if (matchedMsiPackage != null)
                {
                    matchedMsiPackage.MsiProperties = msiPackageProperties;
                    matchedMsiPackage.LaunchConditions = msiPackageLaunchConditions;
                }
            }
        }

        public static List<MsiProperty> GetMsiProperties(string msiPackagePath)
        {
            var msiPropertiesTable = GetMsiTable(msiPackagePath, "Property");
            return MsiProperty.GetMsiProperties(msiPropertiesTable);
        }

        private static DataTable GetMsiTable(string msiPackagePath, string tableName)
        {
            DataTable msiTable;
            using (var msi = new InstallPackage(msiPackagePath, DatabaseOpenMode.Transact) { WorkingDirectory = msiPackagePath })
            {

                msiTable = GetMsiPackageTable(msi, tableName);

                msi.Close();
            }
            return msiTable;
        }

        private static DataTable GetMsiPackageTable(InstallPackage msi, string tableName)
        {
            var tblTable = new DataTable();
            // A missing table yields an empty DataTable with no columns, so callers get zero rows
            // and no exception.
            if (!msi.Tables.Contains(tableName))
            {
                return tblTable;
            }
            var info = msi.Tables[tableName];

            var dataColumns = new List<DataColumn>();
            info.Columns.ToList().ForEach(c => { dataColumns.Add(new DataColumn(c.Name)); });
            tblTable.TableName = info.Name;
            tblTable.Columns.AddRange(dataColumns.ToArray());

            var count = 0;
            // The query returns all cells as one flat row-major list. The loop slices it by column
            // count, so 3 columns and 6 values give 2 rows.
            var values = msi.ExecuteStringQuery(info.SqlSelectString);

            while (count < values.Count)
            {
                var row = tblTable.NewRow();
                for (var i = 0; i < info.Columns.Count; i++)
                {
                    row[i] = values[count++];
                }
                tblTable.Rows.Add(row);
            }
            return tblTable;
        }

        private static void ExecuteAction(InstallPackage msi, string msiActionName, List<MsiProperty> msiProperties)
        {
            // Silent UI is set on the installer for the whole process, so the action shows no
            // dialogs.
            Installer.SetInternalUI(InstallUIOptions.Silent);
            using (var session = Installer.OpenPackage(msi, false))
            {
                session.DoAction(msiActionName);
                msiProperties.ForEach(p =>
                {
                    // Each requirement property is read back from the session after the action has
                    // run.
                    p.Value = session[p.Name];
                });
                session.Close();
            }
        }

        public static void ExtractBundle(string bundlePath, string outputDir)
        {
            Unbinder unbinder = null;
            try
            {
                unbinder = new Unbinder();
                unbinder.Unbind(bundlePath, OutputType.Bundle, outputDir);
            }
            finally
            {
                // The unbinder's own temp files are deleted even if unbinding throws.
                unbinder?.DeleteTempFiles();
            }
        }

        public static void DeleteExtractorWorkingDir()
        {
            try
            {
                // The delete is recursive. A missing folder throws DirectoryNotFoundException.
                Directory.Delete(WorkingDir, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
