namespace RenriNor.Interfaces
{
    /// <summary>
    /// Progress state reported by long tasks; Position runs from zero up to Max.
    /// </summary>
    public class ProgressValue : IProgressValue
    {
        public string Message { get; set; }

        public int Position { get; set; }

        public int Max { get; set; }
    }
}
