using RenriNor.Helper;

namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    /// <summary>
    /// Main and secondary numbers of older short spectrum layouts; the loaders tell their
    /// revisions apart by the patch number.
    /// </summary>
    internal static class ShortSpecInfo
    {
        internal static readonly CaptionedStreamableVersion Version_3_0 = new CaptionedStreamableVersion(3, 0, 0);
        internal static readonly CaptionedStreamableVersion Version_4_0 = new CaptionedStreamableVersion(4, 0, 0);
    }
}
