/*
 * Binds the generic short spectrum to MSPeak held in a HugePeakArray, with Alloc creating this
 * concrete type.
 */
namespace RenriNor.MassFrontier.MSSpectra {
    public class ShortMSSpectrum : Generic.ShortMSSpectrum<MSPeak, Generic.HugePeakArray<MSPeak>> {
        protected override Generic.BaseMSSpectrum<MSPeak, Generic.HugePeakArray<MSPeak>> Alloc() {
            return new ShortMSSpectrum();
        }
    }
}
