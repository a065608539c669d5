using System.Windows;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// A text description of atoms in a structure diagram.
    /// </summary>
    public class StructureText
    {
        /// <summary>
        /// Gets or sets the center point for text to be aligned at when TextAlignment is centered.
        /// </summary>
        /// <value>
        /// The center.
        /// </value>
        public Point Center
        {
            // Center is another name for Location; setting it also forces centred alignment.
            get
            {
                return Location;
            }
            // Setting Location directly leaves Alignment unchanged; only this setter resets it.
            set
            {
                Location = value;
                Alignment = TextAlignment.Center;
            }
        }

        /// <summary>
        /// Gets or sets the hydrogen location.
        /// </summary>
        /// <value>
        /// The hydrogen location.
        /// </value>
        public HydrogenLocation HydrogenLocation { get; set; }

        /// <summary>
        /// Gets or sets the location for this element.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public Point Location { get; set; }

        /// <summary>
        /// Gets or sets the text to draw.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the alignment of the text on this location.
        /// </summary>
        /// <value>
        /// The text alignment.
        /// </value>
        public TextAlignment Alignment { get; set; } = TextAlignment.Center;

        /// <summary>
        /// Gets or sets a hydrogen prefix.
        /// </summary>
        /// <value>
        /// The hydrogen.
        /// </value>
        public string Hydrogen { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the charges for a particular atom.
        /// </summary>
        /// <value>
        /// The element charges.
        /// </value>
        public string Charges { get; set; }

        /// <summary>
        /// Gets or sets the text vertical center adjustment from where the text normally baselines.
        /// </summary>
        /// <value>
        /// The vertical offset.
        /// </value>
        public float VerticalOffset { get; set; } = -0.5f;

        /// <summary>
        /// Gets or sets the hydrogen postfix.
        /// </summary>
        /// <value>
        /// The hydrogen postfix.
        /// </value>
        public string HydrogenPostfix { get; set; } = string.Empty;
    }
}
