namespace RenriNor.RtfParser
{
    /// <summary>
    /// Converts RTF text to HTML through the RtfPipe package.
    /// </summary>
    public class Rtf2Html
    {
        public string ConvertFromRtfToHtml(string rtf)
        {
            return RtfPipe.Rtf.ToHtml(rtf);
        }
    }
}
