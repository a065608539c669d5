namespace BrimerelValvovia.UIComponents.Classes
{
    /// <summary>
    /// Mirrors the import format enum from BrimerelValvovia.CommonCore.SpectralCuration, but in this namespace
    /// </summary>
    public enum ImportFormat
    {
        /// <summary>
        /// Unknown comes first, so it is the default value of the enum.
        /// </summary>
        Unknown,
        MassBank,
        NistMsp,
        PsiSlf,

    }

}
