namespace RenriNor.Settings
{
    /// <summary>
    /// Settings of the spectra range operations.
    /// </summary>
    public class RangeSettings
    {
        private static readonly RangeSettings defaultSettings = new RangeSettings();

        public static RangeSettings Default
        {
            get { return defaultSettings; }
        }

        /// <summary>
        /// Number of peaks between two progress reports while averaging.
        /// </summary>
        public int AverageProgressChange { get; set; }
    }
}
