/*
 * Decides whether two library records are duplicates, going only by the fields switched on in a
 * DuplicateCompounds setting. Equals adds one for each enabled field that matches and calls the
 * records equal when that total equals Criteria.Count. GetHashCode returns 0, so every pair is
 * checked through Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public class RemoveDuplicateRecordsComparer : IEqualityComparer<HmaDatabaseRecord>
    {
        /// <summary>
        /// Read on every Equals call, so the comparer needs to be built with a Criteria instance.
        /// </summary>
        private BrimerelValvovia.UIComponents.Classes.DuplicateCompounds Criteria;
        public RemoveDuplicateRecordsComparer()
          : base()
        {
        }
        public RemoveDuplicateRecordsComparer(BrimerelValvovia.UIComponents.Classes.DuplicateCompounds temp)
        {
            Criteria = temp;
        }
        public bool Equals(HmaDatabaseRecord x, HmaDatabaseRecord y)
        {
            int result = 0;
            // When only one field is enabled, empty values do not count as a match; with two or
            // more enabled, empty equals empty counts. Compound name has no such exception.
            // Example: with only Formula on and both formulas empty, the total is 0, so the
            // records are not equal; with Formula and Smiles on and all four values empty, the
            // total is 2 of 2, so they are equal.
            int count = Criteria.Count;
            if(Criteria.CompoundName && x.Compound.Equals(y.Compound))
            {
                result++;
            }
            if(Criteria.Formula && x.Formula.Equals(y.Formula))
            {
                if(count != 1 || !string.IsNullOrEmpty(x.Formula) || !string.IsNullOrEmpty(y.Formula))
                {
                    result++;
                }
            }
            if(Criteria.Smiles && x.SmilesDescription.Equals(y.SmilesDescription))
            {
                if(count != 1 || !string.IsNullOrEmpty(x.SmilesDescription) || !string.IsNullOrEmpty(y.SmilesDescription))
                {
                    result++;
                }
            }
            if(Criteria.InChiString && x.InChiKey.Equals(y.InChiKey))
            {
                if(count != 1 || !string.IsNullOrEmpty(x.InChiKey) || !string.IsNullOrEmpty(y.InChiKey))
                {
                    result++;
                }
            }
            if(Criteria.CompoundClass)
            {
                // Any shared ';'-separated class counts once; with a single enabled field an empty
                // entry cannot be the shared one, so "" against "" gives no match.
                var clses = x.CompoundClass.Split(';');
                foreach(var cls in clses)
                {
                    if((count != 1 || cls.Length > 0) && y.CompoundClass.Split(';').Contains(cls))
                    {
                        result++;
                        break;
                    }
                }
            }
            if(Criteria.molFile && x.Structure.Equals(y.Structure))
            {
                if(count != 1 || !string.IsNullOrEmpty(x.Structure) || !string.IsNullOrEmpty(y.Structure))
                {
                    result++;
                }
            }
            if(result == Criteria.Count)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public int GetHashCode(HmaDatabaseRecord obj)
        {
            return 0;
        }
    }
}
