namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// The Bond Types known in MOLFile standard
    /// </summary>
    /// <seealso cref="BondTopology"/>
    /// <seealso cref="BondStereo"/>
    public enum BondType
    {
        /// <summary>
        /// Members have no explicit values, so Single is 0, Double is 1 and so on; mapping to a
        /// file's bond count needs an offset of one, and reordering changes the stored meaning.
        /// </summary>
        Single, Double, Triple, Quad, Penta, Hexa
    }

    /// <summary>
    /// The Bond Topology known in MOLFile standard IF NOT "Either"
    /// </summary>
    /// <seealso cref="BondType"/>
    /// <seealso cref="BondStereo"/>
    public enum BondTopology
    {
        /// <summary>
        /// Either is first, so it is the default value (0) of an unset topology field.
        /// </summary>
        Either, Ring, Chain
    }

    /// <summary>
    /// The Bond Stereo values known in MOLFile standard
    /// </summary>
    /// <seealso cref="BondType"/>
    /// <seealso cref="BondTopology"/>
    public enum BondStereo
    {
        /// <summary>
        /// Ordinal position is the value: None is 0, Up 1, Down 6; inserting or removing a member
        /// shifts every later value.
        /// </summary>
        None, 
        Up, 
        Stereo2,
        Cis, 
        Either,
        Stereo5,
        Down
    };

    /// <summary>
    /// The hydrogen label locations relative to an atom
    /// </summary>
    public enum HydrogenLocation
    {
        None, Above, Below, Left, Right, FarRight
    }


    /// <summary>
    /// A Generic iterator by Bond used for our internal common renderers
    /// </summary>
    public interface IBondIterator
    {
        /// <summary>
        /// Move to the first bond
        /// </summary>
        void MoveFirst();

        /// <summary>
        /// Move to next bond
        /// </summary>
        /// <returns></returns>
        bool MoveNext();

        /// <summary>
        /// Get the first point of the bond - e.g the begin of an arrow
        /// </summary>
        MoleculePoint FirstPoint
        {
            get;
        }

        /// <summary>
        /// Get the Second point of te bond - e.g the end of an arrow
        /// </summary>
        MoleculePoint SecondPoint
        {
            get;
        }

        /// <summary>
        /// Get the bond's multiplicity e.g. double, triple - 1, 2, 3, ...
        /// </summary>
        BondType BondType
        {
            // Numbering starts at zero, so Single is 0 while the multiplicity is 1.
            get;
        }
    }

}
