/*
 * Holds a mass tolerance as a resolution mode with full-width values and a digit precision, and
 * converts it to and from MSToleranceSetting. MSTolerancesToTAccurateMass50 doubles mass and ppm
 * accuracies and halves resolving power, and AccurateMass50ToMSTolerances undoes each step, so
 * AMU, MMU, PPM and ResPower settings round-trip, with AMU coming back as MMU. GetAccuMassValue50
 * halves the stored widths again, giving the same mass-unit half-width that
 * MSTolerance.GetAccuracy gives for the original setting.
 */
namespace RenriNor.MassFrontier.Tolerance
{
    #region using directives
    using System;
    #endregion usings
    public struct AccurateMass50
    {
        public AccuracyUnit50 Precision;
        public double PPMPrecision;
        public double MMUPrecision;
        public int DigPrecision;
        public ResolutionType50 Resolution;
        public AccuracyUnit50 ResolutionUnit;
        public double PPMResolution;
        public double MMUResolution;
        public double ResPower;
        private bool UserDefResType;

        /// <summary>
        /// Returns the half-width tolerance in mass units at the given mass: 10 ppm stored as
        /// PPMResolution 20 gives 0.5 * 500 * 20 / 1e6 = 0.005 at mass 500. A MassResolution whose
        /// unit is neither MMU nor PPM falls through to the exception, as does any unlisted
        /// Resolution.
        /// </summary>
        public double GetAccuMassValue50(double Mass)
        {
            switch (this.Resolution)
            {
                case ResolutionType50.UnitResolution:
                    return MSTolerance.UnitAccuracy;

                case ResolutionType50.ResolvingPower:
                    // ResPower holds half the setting's resolving power, so a setting of 10000
                    // stored as 5000 gives 0.5 * 500 / 5000 = 0.05 at mass 500, the same as 500 /
                    // 10000.
                    return 0.5 * Mass / this.ResPower;

                case ResolutionType50.MassResolution:
                    switch (this.ResolutionUnit)
                    {
                        case AccuracyUnit50.MMU:
                            return 0.5 * this.MMUResolution / 1000.0;

                        case AccuracyUnit50.PPM:
                            return 0.5 * Mass * this.PPMResolution / 1000000.0;
                    }
                    break;
            }
            throw new System.InvalidOperationException("Invalid combination of parameters");
        }

        /// <summary>
        /// Builds a new value from the setting alone, without reading the instance it is called on;
        /// fields a branch does not set keep their defaults.
        /// </summary>
        public AccurateMass50 MSTolerancesToTAccurateMass50(MSToleranceSetting tolerance)
        {
            AccurateMass50 result = default(AccurateMass50);
            result.Precision = AccuracyUnit50.MMU;
            // An AccuracyUnit not matched below leaves this unit-resolution mode in place.
            result.Resolution = ResolutionType50.UnitResolution;
            switch (tolerance.AccuracyUnit)
            {
                case AccuracyUnit.Unit:
                    result.Resolution = ResolutionType50.UnitResolution;
                    break;

                case AccuracyUnit.AMU:
                    result.Resolution = ResolutionType50.MassResolution;
                    result.ResolutionUnit = AccuracyUnit50.MMU;
                    // AMU is stored as a full width in mmu: 0.01 AMU becomes 20, which
                    // AccurateMass50ToMSTolerances returns as 10 MMU.
                    result.MMUResolution = 2.0 * tolerance.Accuracy * 1000.0;
                    break;

                case AccuracyUnit.MMU:
                    result.Resolution = ResolutionType50.MassResolution;
                    result.ResolutionUnit = AccuracyUnit50.MMU;
                    result.MMUResolution = tolerance.Accuracy * 2.0;
                    break;

                case AccuracyUnit.ResPower:
                    result.Resolution = ResolutionType50.ResolvingPower;
                    // Resolving power is halved because the tolerance is inversely proportional to
                    // it, so halving it doubles the width like the other branches.
                    result.ResPower = tolerance.Accuracy / 2.0;
                    break;

                case AccuracyUnit.PPM:
                    result.Resolution = ResolutionType50.MassResolution;
                    result.ResolutionUnit = AccuracyUnit50.PPM;
                    result.PPMResolution = tolerance.Accuracy * 2.0;
                    break;
            }
            if (tolerance.MinIsotopicPeakHeightMeasured)
            {
                result.Precision = AccuracyUnit50.PPM;
                // Stores the digits GetPrecision derives for 1e-5 AMU as ppm at mass 300: 0.0333
                // ppm takes two tenfold steps to reach 1, plus 2, giving 4.
                result.DigPrecision = MSTolerance.GetPrecision(1E-05, AccuracyUnit.PPM);
            }
            else
            {
                result.Precision = AccuracyUnit50.DIG;
                result.DigPrecision = (int)tolerance.MinIsotopicPeakHeightMemoryPrecision;
            }
            return result;
        }

        /// <summary>
        /// Copies defaultValue first when given, so fields this struct does not carry keep their
        /// values; a MassResolution with an unmatched ResolutionUnit leaves Accuracy and
        /// AccuracyUnit as copied.
        /// </summary>
        public MSToleranceSetting AccurateMass50ToMSTolerances(MSToleranceSetting defaultValue = null)
        {
            MSToleranceSetting mSToleranceSetting = new MSToleranceSetting();
            if (defaultValue != null)
            {
                mSToleranceSetting.Copy(defaultValue);
            }
            switch (this.Resolution)
            {
                case ResolutionType50.UnitResolution:
                    mSToleranceSetting.Accuracy = MSTolerance.UnitAccuracy;
                    mSToleranceSetting.AccuracyUnit = AccuracyUnit.Unit;
                    break;

                case ResolutionType50.ResolvingPower:
                    mSToleranceSetting.Accuracy = 2.0 * this.ResPower;
                    mSToleranceSetting.AccuracyUnit = AccuracyUnit.ResPower;
                    break;

                case ResolutionType50.MassResolution:
                    switch (this.ResolutionUnit)
                    {
                        case AccuracyUnit50.MMU:
                            // Halves the full width back: MMU 5 becomes MMUResolution 10 and then 5.
                            mSToleranceSetting.Accuracy = this.MMUResolution / 2.0;
                            mSToleranceSetting.AccuracyUnit = AccuracyUnit.MMU;
                            break;

                        case AccuracyUnit50.PPM:
                            mSToleranceSetting.Accuracy = this.PPMResolution / 2.0;
                            mSToleranceSetting.AccuracyUnit = AccuracyUnit.PPM;
                            break;
                    }
                    break;
            }
            // Only the PPM precision maps back to a measured height; MMU and DIG give false.
            mSToleranceSetting.MinIsotopicPeakHeightMeasured = (this.Precision == AccuracyUnit50.PPM);
            mSToleranceSetting.MinIsotopicPeakHeightMemoryPrecision = (IsotopicPeakHeightMemoryPrecision)this.DigPrecision;
            return mSToleranceSetting;
        }
    }
}
