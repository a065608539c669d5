/*
 * Tests OptionsViewModel's commands and properties against a mocked dialog service. Initialize
 * replaces the global ServiceLocator provider with a mock that hands out a real EventAggregator.
 * It does this before constructing the view model, so any IEventAggregator lookup the view model
 * makes resolves to that instance. Each test then starts with a new view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using CommonServiceLocator;
using Moq;
using MvvmDialogs;
using Prism.Events;
using BrimerelValvovia.UIComponents.Properties;
using BrimerelValvovia.UIComponents.ViewModels;
using WinInterop = System.Windows.Interop;
using System.Windows.Controls;
using System.IO;

namespace LibrarySearchUnitTests
{
  /// <summary>
  /// Needs a WPF TabControl, a message box and an STA thread, so it runs on Windows only.
  /// </summary>
  [TestClass]
  [TestCategory("RequiresWindows")]
  public class OptionsViewModelTests
  {
    private string libraryFolderPath = String.Empty;

    private OptionsViewModel optionsVM;

    private Mock<IDialogService> dialogServiceMock;

    [TestInitialize]
    public void Initialize()
    {
      // Built from the working directory, so the Test DB Files folder is looked for relative to
      // wherever the test runner starts.
      this.libraryFolderPath = Path.Combine(Environment.CurrentDirectory, "Test DB Files");
      this.dialogServiceMock = new Mock<IDialogService>();
      EventAggregator eventAggregator = new EventAggregator();
      Mock<IServiceLocator> serviceLocatorMock = new Mock<IServiceLocator>();
      serviceLocatorMock.Setup(x => x.GetInstance<IEventAggregator>()).Returns(eventAggregator).Verifiable();
      // The locator provider is static and process-wide, so it stays in place for later tests in
      // the same run until something replaces it.
      ServiceLocator.SetLocatorProvider(() => serviceLocatorMock.Object);
      this.optionsVM = new OptionsViewModel(this.dialogServiceMock.Object);
    }

    /// <summary>
    /// Verifies the save search settings command.
    /// </summary>
    [TestMethod]
    public void VerifySaveSearchSettingsCommand()
    {
      var defaultSearchOptionsViewModel = new DefaultSearchOptionsViewModel(new DialogService());
      defaultSearchOptionsViewModel.SelectedFiles = new List<string>();
      defaultSearchOptionsViewModel.SelectedFiles.Add(Path.Combine(this.libraryFolderPath, "Test_Database_ver4.db"));
      // The test passes as long as executing the command does not throw; no state is asserted
      // afterwards.
      this.optionsVM.SaveSearchSettingsCommand.Execute();
    }

    /// <summary>
    /// Verifies the cancel search settings command.
    /// </summary>
    [TestMethod]
    public void VerifyCancelSearchSettingsCommand()
    {
      var defaultSearchOptionsViewModel = new DefaultSearchOptionsViewModel(new DialogService());
      defaultSearchOptionsViewModel.SelectedFiles = new List<string>();
      defaultSearchOptionsViewModel.SelectedFiles.Add(Path.Combine(this.libraryFolderPath, "Test_Database_ver4.db"));
      this.optionsVM.CancelSearchSettingsCommand.Execute();
      // DialogResult is a bool?; reading .Value throws if no result was set, so a null result
      // fails this test through an exception rather than an assertion.
      Assert.IsTrue(this.optionsVM.DialogResult.Value);
      Assert.IsTrue(this.optionsVM.CloseTrigger);
    }

    /// <summary>
    /// Verifies the Database Security visibility.
    /// </summary>
    [TestMethod]
    public void VerifyIsDbSecurityVisible()
    {
      this.optionsVM.IsDbSecurityVisible = false;
      Assert.IsFalse(this.optionsVM.IsDbSecurityVisible);
      this.optionsVM.IsDbSecurityVisible = true;
      Assert.IsTrue(this.optionsVM.IsDbSecurityVisible);
    }

    /// <summary>
    /// Verifies the test properties.
    /// </summary>
    [TestMethod]
    public void VerifyTestProperties()
    {
      // Uses its own view model built from the shared mock instead of the optionsVM field.
      var optionsViewModel = new OptionsViewModel(this.dialogServiceMock.Object);
      optionsViewModel.IsDbSecurityVisible = true;
      Assert.AreEqual(optionsViewModel.IsDbSecurityVisible, true);

      optionsViewModel.OptionsTabControl = new TabControl();
      Assert.IsNotNull(optionsViewModel.OptionsTabControl);
    }

    /// <summary>
    /// Verifies the test commnads.
    /// </summary>
    [TestMethod]
    public void VerifyTestCommnads()
    {
      var optionsViewModel = new OptionsViewModel(this.dialogServiceMock.Object);
      optionsViewModel.CancelSearchSettingsCommand.Execute();
      // Casting to bool? makes AreEqual compare nullable values, so a null result fails as an
      // ordinary assertion, unlike the .Value read in the earlier cancel test.
      Assert.AreEqual(optionsViewModel.DialogResult, (bool?)true);
      Assert.AreEqual(optionsViewModel.CloseTrigger, true);
    }
  }
}
