using System;
using BrimerelValvovia.CommonCore.Data;

namespace BrimerelValvovia.CommonCore.Averagine
{
    /// <summary>
    /// Ratio of element occurrences, i.e. how many atoms each of the element.
    /// Provides also atomic weight of the element property.</summary>
    [Serializable]
    public class ElementRatio : IComparable
    {
        /// <summary>Element Symbol.</summary>
        internal string m_Element;
        /// <summary>Element occurrence.</summary>
        internal double m_Occurence;
        /// <summary>Element's atomic weight.</summary>
        internal double m_AtomicWeight;
        /// <summary>Element occurrence.</summary>
        internal int m_IntOccurences;

        /// <summary>Gets element symbol.</summary>
        public string Element
        {
            get { return m_Element; }
        }

        /// <summary>Gets element occurrence.</summary>
        public double Occurrence
        {
            get { return m_Occurence; }
        }

        /// <summary>Gets element's atomic weight.</summary>
        internal double AtomicWeight
        {
            get { return m_AtomicWeight; }
        }

        /// <summary>Gets and sets integer element occurence.</summary>
        internal int IntOccurences
        {
            get { return m_IntOccurences; }
            set { m_IntOccurences = value; }
        }

        /// <summary>
        /// Marked optional so data serialized without this field still deserializes. The field is
        /// then left at 0, because field initializers do not run during deserialization.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        internal uint m_VersionID = 1;

        /// <summary>Initializes a new instance of the ElementRatio class.</summary>
        /// <param name="element">Element Symbol.</param>
        /// <param name="occurrences">Element occurrences.</param>
        public ElementRatio(string element, double occurrences)
        {
            // Atomic weight and the integer count stay 0 here. Until the weight is assigned
            // through the internal field, every instance compares equal to every other.
            m_Element = element;
            m_Occurence = occurrences;
        }

        /// <summary>Compares elements according to their atomic weight.</summary>
        /// <param name="obj">Element to compare with.</param>
        /// <returns>Value indicating the sort order.</returns>
        public int CompareTo(Object obj)
        {
            // 0 indicates equal weight, 1 indicates lower weight and -1 higher weight
            // then elements will be sorted from heaviest to lightest
            int result = 0;

            // A null or non-ElementRatio argument gives null here, so result stays 0 and it counts
            // as equal weight.
            ElementRatio elem = obj as ElementRatio;

            if (elem != null)
            {
                // Compare average atomic weight of elements
                if (this.m_AtomicWeight < elem.m_AtomicWeight)
                {
                    // The sign is reversed so that an ascending sort puts the heaviest element
                    // first. For example, weights 1.0 and 12.0 give 1 here, so the 12.0 entry
                    // sorts ahead.
                    result = 1;
                }
                else if (this.m_AtomicWeight > elem.m_AtomicWeight)
                {
                    result = -1;
                }
            }

            return result;
        }

        /// <summary>Compares two ElementRatios for equality.</summary>
        /// <param name="obj">ElementRatio being compared with this object.</param>
        /// <returns>True if objects are equal, False if they are not.</returns>
        public override bool Equals(Object obj)
        {
            if (!(obj is ElementRatio)) return false;
            // Only atomic weight decides equality, so entries with different symbols or occurrence
            // counts but the same weight are equal.
            return (CompareTo(obj) == 0);
        }

        /// <summary>Gets class hashcode.</summary>
        /// <returns>Returns hashcode.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>Check if the ratios have the same weight.</summary>
        /// <param name="ratio1">First ratio.</param>
        /// <param name="ratio2">Second ratio.</param>
        /// <returns>True if the elements is the same.</returns>
        public static bool operator ==(ElementRatio ratio1, ElementRatio ratio2)
        {
            // The cast to object keeps this null test from re-entering this operator. Two nulls
            // are equal, and null against an instance is not.
            if ((object)ratio1 == null) return (object)ratio2 == null;
            return (ratio1.Equals(ratio2));
        }

        /// <summary>Check if the ratios have different weights.</summary>
        /// <param name="ratio1">First ratio.</param>
        /// <param name="ratio2">Second ratio.</param>
        /// <returns>True if the elements have different weights.</returns>
        public static bool operator !=(ElementRatio ratio1, ElementRatio ratio2)
        {
            return !(ratio1 == ratio2);
        }

        /// <summary>Check if the first ElementRatio's weight is smaller.</summary>
        /// <param name="ratio1">First ratio.</param>
        /// <param name="ratio2">Second ratio.</param>
        /// <returns>True if the first ElementRatio's weight is smaller than the seconds.</returns>
        public static bool operator <(ElementRatio ratio1, ElementRatio ratio2)
        {
            // CompareTo sorts the heaviest first, so a lighter ratio compares greater than 0.
            return (ratio1.CompareTo(ratio2) > 0);
        }

        /// <summary>Check if the first ElementRatio's weight is greater.</summary>
        /// <param name="ratio1">First ratio.</param>
        /// <param name="ratio2">Second ratio.</param>
        /// <returns>True if the first ElementRatio's weight is greater than the seconds.</returns>
        public static bool operator >(ElementRatio ratio1, ElementRatio ratio2)
        {
            return (ratio1.CompareTo(ratio2) < 0);
        }
    }
}
