namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// A rectangle in drawing coordinates, Y growing downward.
    /// </summary>
    public class StructPlotRectangle
    {
        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Width => Right - Left;

        public float Height => Bottom - Top;
    }
}
