/*
 * Holds a Composition string with its TMass, RDB and DeltaMass as four settable properties and no
 * logic of its own.
 */
using System;

namespace BrimerelValvovia.ElementalComposition
{
    public class ElementalCompositionDetails
    {
        public String Composition
        {
            get;
            set;
        }

        public Double TMass
        {
            get;
            set;
        }

        public Double RDB
        {
            get;
            set;
        }

        public Double DeltaMass
        {
            get;
            set;
        }
    }
}
