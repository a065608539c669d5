using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RenriNor.Helper;

namespace RenriNor.MassFrontier.MSSpectra.Generic {
	partial class BaseMSSpectrum<TPeak, TPeakList> {

        public static int GetPrecursors( string filter, List<SimplePrecursorInfo> precursors)
        {
            // The caller's list is reused, so anything already in it is discarded first.
            precursors.Clear();
            int number = filter.Sum(c => c == '@' ? 1 : 0);
            if (number == 0) return 0;
            int length = filter.Length;
            int start = filter.IndexOf('@');
            for (int i = 1; i <= number; i++) {
                StringBuilder aMass = new StringBuilder();
                StringBuilder aValue = new StringBuilder();
                StringBuilder aAct = new StringBuilder();
                while (start > 0 && filter[start] != ' ') {
                    start--;
                }
                if (filter[start] == ' ') {
                    start = start + 1;
                }
                while (start < length && filter[start] != '@') {
                    aMass.Append(filter[start]);
                    start++;
                }
                if (filter[start] == '@') {
                    start = start + 1;
                }
                while (start < length && !char.IsDigit(filter[start])) {
                    aAct.Append(filter[start]);
                    start++;
                }
                while (start < length && filter[start] != ' ') {
                    aValue.Append(filter[start]);
                    start++;
                }
                double mass = ParseDouble(aMass.ToString(), 0d);
                double energy = ParseDouble(aValue.ToString(), 0d);
                string act = aAct.ToString();
                // A missing activation defaults to CID. CID and HCD are matched
                // case-insensitively, and any other text becomes Unknown.
                IonActivation selectedIonActivation =
                    String.Equals(act, "") || String.Compare(act, "CID", StringComparison.OrdinalIgnoreCase) == 0
                        ? IonActivation.CID
                        : String.Compare(act, "HCD", StringComparison.OrdinalIgnoreCase) == 0 ? IonActivation.HCD : IonActivation.Unknown;
                // ParseDouble turns unparsable text into 0, so a bad mass fails this check. An
                // empty or unparsable energy is accepted as 0.
                if (mass <= 0 || energy < 0 || selectedIonActivation == IonActivation.Unknown) {
                    precursors.Clear();
                    return 0;
                }
                precursors.Add(new SimplePrecursorInfo(mass, selectedIonActivation, energy));
                if (i != number) {
                    // This moves to the next '@' for the next precursor. Reaching the end of the
                    // string means there are fewer precursors than '@' signs were counted, so the
                    // whole result is dropped.
                    while (start < length && filter[start] != '@') {
                        start++;
                    }
                    if (start == length) {
                        precursors.Clear();
                        return 0;
                    }
                }
            }
            if (number != precursors.Count)
                return 0; //just for sure
            else return number;
        }

        private static double ParseDouble(string text, double defaultValue)
        {
            double value;
            // The invariant culture keeps '.' as the decimal separator whatever the machine's
            // locale is.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
