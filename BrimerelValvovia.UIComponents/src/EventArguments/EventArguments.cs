using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.CommonCore.PlotCore;
using BrimerelValvovia.LibrarySearch.SearchCore;

namespace BrimerelValvovia.UIComponents.EventArguments
{
    /// <summary>
    /// Payload of SaveOptionsEvent; a subscriber that could not save sets IsSuccess to false.
    /// </summary>
    public class SaveDefaultValuesArgs
    {
        public bool IsSuccess { get; set; }
    }

    /// <summary>
    /// A chromatogram to draw: the signal, its time range, file and filter, and the plot range and style.
    /// </summary>
    public class ChromatogramGenerationArgs
    {
        public Signal ArraySignal { get; set; }
        public DoubleRange TimeRange { get; set; }
        public string FileName { get; set; }
        public PeakChromatogramSettings Settings { get; set; }
        public DoubleRange Range { get; set; }
        public XYGraphBase.Style ChromatogramPlotStyle { get; set; }
    }

    /// <summary>
    /// A mass range selected on one of the spectrum panes, named by the pane header.
    /// </summary>
    public class SpectrumRegionSelectionArgs
    {
        public MassRange MassRangeValues { get; set; }
        public string SpectrumType { get; set; }
    }

    /// <summary>
    /// Values published on DatabaseSecuritySaveEvent.
    /// </summary>
    public static class DatabaseSecurityArgType
    {
        public const int SaveFromOptions = 1;
    }

    /// <summary>
    /// Values published on SaveDefaultRecalOptionsEvent.
    /// </summary>
    public static class SaveDefaultStatus
    {
        public const int None = 0;
    }
}
