using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host creates the application named here, from the assembly that
// BootstrapperCore.config names.
[assembly: BootstrapperApplication(typeof(ObviLix.CustomBootstrapper))]
