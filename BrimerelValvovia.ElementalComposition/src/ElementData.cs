/*
 * Describes one element row of the formula search. CopyElementalParameters in ElementalCalculator
 * turns each entry into an in-use ElementSubset built from its Sign, its Mass, its NominalMass
 * truncated to int, and its MinQuantity and MaxQuantity count bounds.
 */
using System;

namespace BrimerelValvovia.ElementalComposition
{
    public class ElementData
    {      
        public int IsoTopeMaxQuantity
        {
            get;
            set;
        }

        public int IsoTopeMinQuantity
        {
            get;
            set;
        }

        public String IsoTopeSign
        {
            get;
            set;
        }

        public double Mass
        {
            get;
            set;
        }

        public int MaxQuantity
        {
            get;
            set;
        }

        public int MinQuantity
        {
            get;
            set;
        }

        public double NominalMass
        {
            get;
            set;
        }

        public string Sign
        {
            get;
            set;
        }
    }
}
