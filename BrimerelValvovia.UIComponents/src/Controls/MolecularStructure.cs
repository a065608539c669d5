using System.Windows;
using System.Windows.Controls;
using MoleculeStructureBuilder = BrimerelValvovia.CommonCore.WpfMOLFileIO.MoleculeStructureBuilder;

namespace BrimerelValvovia.UIComponents.Controls
{
    /// <summary>
    /// Interaction logic for MolecularStructure.xaml
    /// </summary>
    public partial class MolecularStructure : UserControl
    {
        // This is the dependency property that will be used to pass molecular structure data
        public static readonly DependencyProperty MoleculeStructureProperty = DependencyProperty.Register("MoleculeStructure",
                                                typeof(MoleculeStructureBuilder), typeof(MolecularStructure),
                                                new FrameworkPropertyMetadata(OnMoleculeStructureChanged));

        /// <summary>
        /// Constructor
        /// </summary>
        public MolecularStructure()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the Molecule_Structure
        /// </summary>
        public MoleculeStructureBuilder MoleculeStructure
        {
            get
            {
                return (MoleculeStructureBuilder)GetValue(MoleculeStructureProperty);
            }
            set
            {
                SetValue(MoleculeStructureProperty, value);
            }
        }

        /// <summary>
        /// Sets property changed callback on molecule structure change
        /// </summary>
        /// <param name="d">d</param>
        /// <param name="e">e</param>
        private static void OnMoleculeStructureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)

        {
            MolecularStructure moleculeControl = d as MolecularStructure;
            // Null is ignored, so clearing the property leaves the previous structure drawn.
            MoleculeStructureBuilder structureBuilder = (MoleculeStructureBuilder)e.NewValue;
            if (moleculeControl != null && structureBuilder != null)
            {
                // The builder is handed to the inner control, then this control is invalidated so
                // the new structure is redrawn.
                moleculeControl.molecularStructure.InitializeStructureControl(structureBuilder);
                moleculeControl.InvalidateVisual();
            }
        }
    }
}
