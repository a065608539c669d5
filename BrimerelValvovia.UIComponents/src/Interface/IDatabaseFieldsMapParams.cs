
namespace BrimerelValvovia.UIComponents.Interface
{
    /// <summary>
    /// Defines all necessary methods and properties that
    /// will be used to map retrieved params from LibrarySearchProcessing / SpectralCurator following SearchData format specification 
    /// </summary>
    public interface IDatabaseFieldsMapParams
    {
        #region Needed For All Databases

        /// <summary>
        /// Adduct and polarity are stored as integer codes.
        /// </summary>
        int AdductToUse { get; set; }

        int PolarityToUse { get; set; }

        /// <summary>
        /// Open parameter from user's selection of DefaultMapOptions.xml 
        /// </summary>
        string GetDefaultMapOptionsFilePath();

        /// <summary>
        /// Loads the stored defaults into this object's properties; returns nothing.
        /// </summary>
        void GetDefaultMapOptionsValues();

        #endregion

        #region Needed For Specific Databases

        /// <summary>
        /// Nullable because a charge applies only to some databases.
        /// </summary>
        int? Charge { get; set; }

        /// <summary>
        /// Selected compound lists are passed as integer identifiers.
        /// </summary>
        int[] CompoundListToUse { get; set; }


        #endregion
    }
}
