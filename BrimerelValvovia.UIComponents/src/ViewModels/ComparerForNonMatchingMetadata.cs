/*
 * Treats two library records as equal only when nearly all their metadata agrees, for use wherever
 * an IEqualityComparer of records is taken. Equals counts matching fields out of fourteen. It
 * accepts all fourteen, or thirteen when the given Criteria has CompoundClass off and the class is
 * the only field that differs. GetHashCode returns 0 for every record, so hashed collections
 * compare every pair through Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelValvovia.LibrarySearch.SearchAlgorithms;

namespace BrimerelValvovia.UIComponents.ViewModels
{
    public class ComparerForNonMatchingMetadata : IEqualityComparer<HmaDatabaseRecord>
    {
        /// <summary>
        /// Optional; without it only a full fourteen-field match counts as equal.
        /// </summary>
        private BrimerelValvovia.UIComponents.Classes.DuplicateCompounds Criteria;
        public ComparerForNonMatchingMetadata()
          : base()
        {
        }
        public ComparerForNonMatchingMetadata(BrimerelValvovia.UIComponents.Classes.DuplicateCompounds temp)
        {
            Criteria = temp;
        }

        public bool Equals(HmaDatabaseRecord record, HmaDatabaseRecord entry)
        {
            // Counts matches across five structure fields, compound class, tag and seven database
            // identifiers, fourteen in all.
            int result = 0;
            if (record.Compound.Equals(entry.Compound))
            {
                result++;
            }
            if (record.Formula.Equals(entry.Formula))
            {
                result++;
            }
            if (record.SmilesDescription.Equals(entry.SmilesDescription))
            {
                result++;
            }
            if (record.InChiKey.Equals(entry.InChiKey))
            {
                result++;
            }
            if (record.Structure.Equals(entry.Structure))
            {
                result++;
            }
            bool IsCompoundClassMatched = false;
            // Classes match if any ';'-separated entry of record appears in entry: "a;b" and "b;c"
            // share "b". Two empty class strings also match, since each splits into one empty
            // entry.
            var clses = record.CompoundClass.Split(';');
            foreach (var cls in clses)
            {
                if (entry.CompoundClass.Split(';').Contains(cls))
                {
                    result++;
                    IsCompoundClassMatched = true;
                    break;
                }
            }
            if (record.Tag.Equals(entry.Tag))
            {
                result++;
            }
            if (record.CasId.Equals(entry.CasId))
            {
                result++;
            }
            if (record.ChemSpiderId.Equals(entry.ChemSpiderId))
            {
                result++;
            }
            if (record.HMDBId.Equals(entry.HMDBId))
            {
                result++;
            }
            if (record.KEGGId.Equals(entry.KEGGId))
            {
                result++;
            }
            if (record.PubChemId.Equals(entry.PubChemId))
            {
                result++;
            }
            if (record.mzCloudId.Equals((object)entry.mzCloudId))
            {
                result++;
            }
            if (record.PeptideSequence.Equals(entry.PeptideSequence))
            {
                result++;
            }
            // Example: with Criteria.CompoundClass false, classes "a" and "b" and the other
            // thirteen fields equal give 13 and count as equal; if the classes matched and some
            // other field differed, 13 would not be enough.
            if (result == 14 || (Criteria != null && !Criteria.CompoundClass && result == 13 && !IsCompoundClassMatched))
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
