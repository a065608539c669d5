using System.Windows;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// A bond line from First to Second, or a filled wedge triangle First, Second, Third.
    /// </summary>
    public class StructureBondLine
    {
        public Point First { get; set; }

        public Point Second { get; set; }

        public Point Third { get; set; }

        public bool IsTriangle { get; set; }
    }
}
