/*
 * Holds the criteria for narrowing a library search: seven string lists and three numeric maps,
 * one private field behind each read-write property. The constructor fills every field with an
 * empty collection, so a new instance reads as "no criteria" rather than null. Each getter hands
 * back the stored instance itself, so a caller that adds to it changes this object's state
 * directly.
 */
using System.Collections.Generic;

namespace BrimerelValvovia.LibrarySearch.SearchCore
{
    public class Filters
    {
        private List<string> compoundList;

        private List<string> compoundClassList;

        private List<string> formulaList;

        private List<string> fragmentationModeList;

        private List<string> sequenceList;

        private List<string> scanFilterList;

        private List<string> curatedSpectrumList;

        /// <summary>
        /// Each map takes double keys to double values, so a key can appear only once: calling Add
        /// with an existing key throws, while the indexer overwrites the old value.
        /// </summary>
        private Dictionary<double, double> precursorRange;

        private Dictionary<double, double> retentionTimeRange;

        private Dictionary<double, double> collisionEnergyRange;

        /// <summary>
        /// Fills every field with an empty collection so callers can call Add or Count without
        /// checking for null first. A setter given null undoes this for that property.
        /// </summary>
        public Filters()
        {
            compoundList = new List<string>();
            compoundClassList = new List<string>();
            formulaList = new List<string>();
            fragmentationModeList = new List<string>();
            sequenceList = new List<string>();
            scanFilterList = new List<string>();
            curatedSpectrumList = new List<string>();
            precursorRange = new Dictionary<double, double>();
            retentionTimeRange = new Dictionary<double, double>();
            collisionEnergyRange = new Dictionary<double, double>();
        }

        /// <summary>
        /// The setter swaps in the caller's list without copying it, so later edits through either
        /// reference show up in both.
        /// </summary>
        public List<string> CompoundList
        {
            get { return compoundList; }
            set { compoundList = value; }
        }

        public List<string> CompoundClassList
        {
            get { return compoundClassList; }
            set { compoundClassList = value; }
        }

        public List<string> FormulaList
        {
            get { return formulaList; }
            set { formulaList = value; }
        }

        public List<string> FragmentationModeList
        {
            get { return fragmentationModeList; }
            set { fragmentationModeList = value; }
        }

        public List<string> SequenceList
        {
            get { return sequenceList; }
            set { sequenceList = value; }
        }

        public List<string> ScanFilterList
        {
            get { return scanFilterList; }
            set { scanFilterList = value; }
        }

        public List<string> CuratedSpectrumList
        {
            get { return curatedSpectrumList; }
            set { curatedSpectrumList = value; }
        }

        public Dictionary<double, double> PrecursorRange
        {
            get { return precursorRange; }
            set { precursorRange = value; }
        }

        public Dictionary<double, double> RetentionTimeRange
        {
            get { return retentionTimeRange; }
            set { retentionTimeRange = value; }
        }

        public Dictionary<double, double> CollisionEnergyRange
        {
            get { return collisionEnergyRange; }
            set { collisionEnergyRange = value; }
        }
    }
}
