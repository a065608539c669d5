/*
 * Unit tests for DefaultElementalCompositionOptionsViewModel. Each test gets a fresh view model,
 * built after a mocked service locator is installed, so any IEventAggregator request through
 * ServiceLocator returns one shared real aggregator. The tests check the values left by the
 * restore command, read back the mass tolerance unit, publish the restore-defaults event, and
 * build the view model with no saved options file in the user profile. The last test works on the
 * real file system and puts any existing saved file back.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using BrimerelValvovia.UIComponents.ViewModels;
using CommonServiceLocator;
using BrimerelValvovia.UIComponents.Events;
using BrimerelValvovia.ElementalComposition.Enumerations;
using Prism.Events;
using Moq;

namespace LibrarySearchUnitTests
{
    [TestClass]
    public class DefaultElementalCompositionOptionsViewModelTests 
    {
        /// <summary>
        /// Reassigned by Initialize before every test, so no view model state carries between
        /// tests.
        /// </summary>
        DefaultElementalCompositionOptionsViewModel defaultElementalCompositionVM;
        [TestInitialize]
        public void Initialize()
        {
            // The same aggregator instance is returned on every lookup, so the event published in
            // VerifyExecuteRestoreAll goes through whatever aggregator was resolved at
            // construction.
            EventAggregator eventAggegrater = new EventAggregator();
            var serviceMock = new Mock<IServiceLocator>();
            serviceMock.Setup(x => x.GetInstance<IEventAggregator>()).Returns(eventAggegrater).Verifiable();
            // Set before the view model is constructed, so any locator lookup made during
            // construction gets the mock.
            ServiceLocator.SetLocatorProvider(() => serviceMock.Object);
            defaultElementalCompositionVM = new DefaultElementalCompositionOptionsViewModel();
        }


        [TestMethod]
        public void VerifyRevertToDefaultValuesCommand()
        {
            // Runs the restore command first, so the asserted values are the ones it leaves rather
            // than whatever the constructor loaded.
            defaultElementalCompositionVM.RestoreCommand.Execute();
            Assert.AreEqual(defaultElementalCompositionVM.RDBMin, -0.5);
            Assert.AreEqual(defaultElementalCompositionVM.RDBMax, 100);
            Assert.AreEqual(defaultElementalCompositionVM.MassTolerance, 20);
            Assert.AreEqual(defaultElementalCompositionVM.MassToleranceSelectedUnit, "ppm");
            Assert.IsTrue(defaultElementalCompositionVM.UseRepresentativeElements);
            Assert.IsTrue(defaultElementalCompositionVM.AbsoluteIntensityError);
            Assert.IsTrue(defaultElementalCompositionVM.WeightIntensityErrorByAbundance);
            Assert.IsTrue(defaultElementalCompositionVM.WeightMassErrorByAbundance);
            Assert.IsFalse(defaultElementalCompositionVM.AutomaticIntensityThreshold);
            // These properties are checked only for being non-null, not for their contents.
            Assert.IsNotNull(defaultElementalCompositionVM.SearchOptions);
            Assert.IsNotNull(defaultElementalCompositionVM.AvailableCentroidAlgorithms);
            Assert.IsNotNull(defaultElementalCompositionVM.AvailablePatternNormalizationMode);
            Assert.IsNotNull(defaultElementalCompositionVM.AvailableMissingPacketPenaltyMode);
            Assert.IsNotNull(defaultElementalCompositionVM.CentroidAlgorithm);
            Assert.AreEqual(defaultElementalCompositionVM.ExpectedIntensityError, 10.0);
            Assert.AreEqual(defaultElementalCompositionVM.ExpectedMassError, 10.0);
            Assert.AreEqual(defaultElementalCompositionVM.IntensityThresholdPercentTheory, 0.1);
            Assert.AreEqual(defaultElementalCompositionVM.HundredFitExpectedError, 0.2);
            Assert.AreEqual(defaultElementalCompositionVM.MassToleranceMaxValue, 1000.0);
            Assert.AreEqual(defaultElementalCompositionVM.MassToleranceMinValue, 0.0);
            Assert.IsNotNull(defaultElementalCompositionVM.NitrogenRules);
            Assert.AreEqual(defaultElementalCompositionVM.RDBequivMaxValue, 1000.0);
            Assert.AreEqual(defaultElementalCompositionVM.RDBequivMinValue, -1000.0);
            Assert.IsNotNull(defaultElementalCompositionVM.MassToleranceToolTip);
            Assert.AreEqual(defaultElementalCompositionVM.ZeroFitExpectedError, 1.0);
        }

        [TestMethod]
        public void VerifyPropertySetting()
        {
            defaultElementalCompositionVM.MassToleranceSelectedUnit = "mmu";
            Assert.AreEqual(defaultElementalCompositionVM.MassToleranceSelectedUnit, "mmu");
            // The second assignment shows that the setter replaces the earlier value.
            defaultElementalCompositionVM.MassToleranceSelectedUnit = "amu";
            Assert.AreEqual(defaultElementalCompositionVM.MassToleranceSelectedUnit, "amu");
        }

        [TestMethod]
        public void VerifyExecuteRestoreAll()
        {
            // Publishes on the aggregator returned by the mocked locator, then expects
            // flat-envelope normalization.
            ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<RestoreDefaultOptionsEvent>().Publish(0);
            Assert.AreEqual(defaultElementalCompositionVM.NormalizationMode, PatternNormalizationMode.FlatEnvelope);
        }

        [TestMethod]
        public void LoadElementalComposition_IfNoDefaultParametersFileSaved()
        {
            // Builds the saved options path under the user profile, creating each missing folder
            // level so the copy back has a directory to write into.
            string winSavePath= Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            winSavePath = Path.Combine(winSavePath, "Brimerel Scientific");
            if (!Directory.Exists(winSavePath))
            {
                Directory.CreateDirectory(winSavePath);
            }
            winSavePath = Path.Combine(winSavePath, "mzVault");
            if (!Directory.Exists(winSavePath))
            {
                Directory.CreateDirectory(winSavePath);
            }
            winSavePath = Path.Combine(winSavePath, "UserDefinedElementCompOptions.xml");
            string backupPath = null;
            if (File.Exists(winSavePath))
            {
                // Deleting any saved file forces the constructor below onto its built-in defaults,
                // which is the case this test covers. The current user's saved options are copied
                // aside first and put back when the test ends.
                backupPath = Path.GetTempFileName();
                File.Copy(winSavePath, backupPath, true);
                File.Delete(winSavePath);
            }
            // The finally block puts the backed-up file back even when the assertion fails.
            try
            {
                defaultElementalCompositionVM = new DefaultElementalCompositionOptionsViewModel();
                Assert.AreEqual(defaultElementalCompositionVM.NormalizationMode, PatternNormalizationMode.FlatEnvelope);
            }
            finally
            {
                // Null means no saved file existed before the test, so there is nothing to
                // restore.
                if (backupPath != null)
                {
                    File.Copy(backupPath, winSavePath, true);
                    File.Delete(backupPath);
                }
            }

        }

    }
}
