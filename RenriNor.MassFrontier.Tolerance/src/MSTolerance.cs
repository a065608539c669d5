/*
 * Converts mass tolerances between AMU and relative units (mmu, ppm, resolving power), works out
 * how many decimals a mass or accuracy needs, formats them as text and tests whether two peaks
 * match. GetRelativeAccuracy and GetAccuracy are the two conversion directions, GetPrecision
 * counts digits on top of GetRelativeAccuracy, and the formatting methods build on GetPrecision.
 * Digit counts are capped at 7, and the two-argument GetPrecision evaluates relative units at
 * BaseToleranceMass.
 */
namespace RenriNor.MassFrontier.Tolerance
{
    #region using directives
    using System;
    using System.Diagnostics.CodeAnalysis;

    #endregion usings
    public static class MSTolerance
    {
        public const double BaseToleranceMass = 300.0;

        public const float UnitAccuracy = 0.5f;

        public const double BestAccuracy = 1E-07;

        /// <summary>
        /// Matches when either centre lies inside the other's window. With mz1 100, delta1 0.1 and
        /// mz2 100.15, delta2 0.01 neither holds and the result is false; widening delta1 to 0.2
        /// makes it true.
        /// </summary>
        public static bool CompareMM(double mz1, double delta1, double mz2, double delta2)
        {
            bool result;
            if (mz1 >= mz2 - delta2 && mz1 <= mz2 + delta2)
            {
                result = true;
            }
            else if (mz2 >= mz1 - delta1)
            {
                result = (mz2 <= mz1 + delta1);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public static bool Compare(double mz1, double delta1, double mz2, double delta2)
        {
            return MSTolerance.CompareMM(mz1, delta1, mz2, delta2);
        }

        /// <summary>
        /// Fixed-point text in the current culture, with a negative digit count clamped to 0.
        /// </summary>
        public static string MassToString(double mass, int digits)
        {
            return mass.ToString("F" + Math.Max(0, digits));
        }

        /// <summary>
        /// The accuracy is in AMU, so the decimals are its tenfold steps to reach 1, plus 2: 0.02
        /// gives 4.
        /// </summary>
        public static string MassToString(double mass, double amuAccuracy)
        {
            return MSTolerance.MassToString(mass, MSTolerance.GetPrecision(mass, amuAccuracy, AccuracyUnit.AMU));
        }

        /// <summary>
        /// Picks display decimals: 3 or more gets none, values down to 0.005 get 3, down to 0.0005
        /// get 4, and smaller ones fall back to GetPrecision at mass 300, so 0.0002 gives 6.
        /// </summary>
        private static int GetMyDigits(double x, AccuracyUnit accuracyUnit)
        {
            if (x >= 3.0)
            {
                return 0;
            }
            if (x >= 0.005)
            {
                return 3;
            }
            if (x >= 0.0005)
            {
                return 4;
            }
            return MSTolerance.GetPrecision(x, accuracyUnit);
        }

        /// <summary>
        /// AMU takes its decimals from GetMyDigits and every other unit gets one decimal, with
        /// group separators from the current culture.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0")]
        public static string AccuracyToStr(double accuracyValue, AccuracyUnit accuracyUnit)
        {
            switch (accuracyUnit)
            {
                // The unit case ignores accuracyValue and shows the 0.5 constant with two
                // decimals.
                case AccuracyUnit.Unit:
                    return UnitAccuracy.ToString("N2");
                case AccuracyUnit.AMU:
                    return accuracyValue.ToString("N" + MSTolerance.GetMyDigits(accuracyValue, accuracyUnit));
                case AccuracyUnit.MMU:
                    return accuracyValue.ToString("N1");
                case AccuracyUnit.ResPower:
                    return accuracyValue.ToString("N1");
                case AccuracyUnit.PPM:
                    return accuracyValue.ToString("N1");
                default:
                    return accuracyValue.ToString("N1");
            }
        }

        public static string AccuracyToString(double accuracyValue, AccuracyUnit accuracyUnit)
        {
            return MSTolerance.AccuracyToStr(accuracyValue, accuracyUnit);
        }

        public static string AccuracyToStringWithUnit(double AMURes, double baseMass, AccuracyUnit resultUnit, bool addUnit = true)
        {
            // A zero accuracy skips conversion and prints 0; otherwise AMURes is converted at
            // baseMass, so 0.005 at mass 500 in ppm prints 10.0 ppm.
            string str = MSTolerance.AccuracyToString(Math.Abs(AMURes) <= 0.0 ? 0.0f : MSTolerance.GetRelativeAccuracy(baseMass, AMURes, resultUnit), resultUnit);
            if (addUnit)
            {
                switch (resultUnit)
                {
                    case AccuracyUnit.MMU:
                        return str + " mmu";
                    case AccuracyUnit.PPM:
                        return str + " ppm";
                    // Every other unit, resolving power included, gets the Th suffix.
                    default:
                        return str + " Th";
                }
            }
            return str;
        }

        public static string AccuracyUnitAsString(AccuracyUnit accUnit)
        {
            switch (accUnit)
            {
                case AccuracyUnit.Unit:
                    return "amu";
                case AccuracyUnit.AMU:
                    return "amu";
                case AccuracyUnit.MMU:
                    return "mmu";
                case AccuracyUnit.PPM:
                    return "ppm";
                case AccuracyUnit.ResPower:
                    return "M/DM";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Counts decimals up to the last character after the separator that is neither '0' nor the
        /// separator, so "12.3400" gives 2 and "12.000" or text without a separator gives 0;
        /// non-digit characters count as well.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="2")]
        public static int GetMassDigitPrecision(string number, char decimalSeparator = '.')
        {
            int digits = 0;
            int separatorIndex = number.IndexOf(decimalSeparator);
            if (separatorIndex >= 0)
            {
                for (int i = 1 + separatorIndex; i < number.Length; i++)
                {
                    if (number[i] != '0' && number[i] != number[separatorIndex])
                    {
                        digits = i - separatorIndex;
                    }
                }
            }
            return digits;
        }

        /// <summary>
        /// Converts a mass-unit accuracy into the target unit, the inverse of GetAccuracy. The 1e-7
        /// floors avoid division by zero.
        /// </summary>
        public static float GetRelativeAccuracy(double mass, double AMUAccuracy, AccuracyUnit accuracyUnit)
        {
            switch (accuracyUnit)
            {
                case AccuracyUnit.MMU:
                    return (float)(1000.0 * AMUAccuracy);
                case AccuracyUnit.ResPower:
                    // At mass 500, 0.005 AMU gives a resolving power of 100000.
                    return (float)(mass / Math.Max(BestAccuracy, AMUAccuracy));
                case AccuracyUnit.PPM:
                    return (float)(1000000.0 * AMUAccuracy / Math.Max(1E-07, mass));
                case AccuracyUnit.AMU:
                    return (float)AMUAccuracy;
                default:
                    // Unit and unlisted units have no relative form and return BestAccuracy.
                    return (float)BestAccuracy;
            }
        }

        /// <summary>
        /// Converts an accuracy in accuracyUnit into AMU at the given mass, narrowed to float: 10
        /// ppm at 500 gives 0.005, resolving power 10000 at 500 gives 0.05.
        /// </summary>
        public static float GetAccuracy(double mass, double accuracy, AccuracyUnit accuracyUnit)
        {
            switch (accuracyUnit)
            {
                case AccuracyUnit.ResPower:
                    return (float)(mass / accuracy);
                case AccuracyUnit.PPM:
                    return (float)(mass * accuracy / 1000000.0);
                case AccuracyUnit.MMU:
                    return (float)(accuracy / 1000.0);
                case AccuracyUnit.AMU:
                    return (float)accuracy;
                default:
                    return (float)BestAccuracy;
            }
        }

        /// <summary>
        /// Converts an AMU accuracy to accuracyUnit at mass, counts tenfold steps until it reaches
        /// 1, adds 2 and caps at 7; a relative value already 1 or more, such as 0.005 AMU as mmu,
        /// gives 2.
        /// </summary>
        public static int GetPrecision(double mass, double accuracy, AccuracyUnit accuracyUnit)
        {
            int digits = 0;
            // Accuracies at or below BestAccuracy, zero and negatives included, take the cap
            // directly.
            if (accuracy <= BestAccuracy)
            {
                return 7;
            }
            double relativeAccuracy = MSTolerance.GetRelativeAccuracy(mass, accuracy, accuracyUnit);
            while (relativeAccuracy < 1.0)
            {
                digits++;
                relativeAccuracy *= 10.0;
            }
            digits += 2;
            return Math.Min(digits, 7);
        }

        /// <summary>
        /// Folds a tolerance into a running smallest tolerance; a running value of 0 is not set yet.
        /// </summary>
        public static double GetRelativeToleranceForMass(double current, double tolerance)
        {
            // A negative running value also counts as unset: current 0 with tolerance 0.01 gives
            // 0.01, and current 0.005 then keeps 0.005.
            return current > 0.0 ? Math.Min(current, tolerance) : tolerance;
        }

        /// <summary>
        /// Relative units are evaluated at mass 300, so ppm and resolving-power precisions are
        /// those at that mass.
        /// </summary>
        public static int GetPrecision(double accuracy, AccuracyUnit unit)
        {
            return MSTolerance.GetPrecision(BaseToleranceMass, accuracy, unit);
        }
    }
}
