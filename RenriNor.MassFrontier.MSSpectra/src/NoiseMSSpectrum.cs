/*
 * Adds a noise level to each peak and defines a spectrum built from such peaks. Peaks are recycled
 * through one static pool per type. The merge, sum and normalise steps extend the base peak
 * operations so that noise follows the abundance rule: it is added when cumulating, the larger
 * value is kept otherwise, and it is divided by the count when averaging.
 */
using System;
using RenriNor.Helper;
using RenriNor.MassFrontier.MSSpectra.Generic;
using Singletons;

namespace RenriNor.MassFrontier.MSSpectra
{
    public class NoiseMSPeak : MSPeak
    {
        private float noise;

        public NoiseMSPeak() => ClearPeak();

        #region Memory manager
        /// <summary>
        /// All NoiseMSPeak instances share this pool; Alloc takes a peak from it and Dealloc
        /// returns this instance to it.
        /// </summary>
        private static readonly MemoryPool<NoiseMSPeak> MemoryPool = new MemoryPool<NoiseMSPeak>();

        public override BaseMSPeak Alloc()
        {
            return MemoryPool.Pool();
        }

        public override void Dealloc()
        {
            MemoryPool.Return(this);
        }
        #endregion Memory manager

        /// <summary>
        /// Noise is stored as a float, which accounts for the 4 bytes that GetOccupiedMemory adds.
        /// </summary>
        public double Noise { get => noise; set => noise = (float)value; }

        /// <summary>
        /// When noise is zero, a fixed table value is returned instead of dividing by zero.
        /// </summary>
        public double SNRation { get => Noise != 0 ? Abund / Noise : SpectrumTable.ReadDouble(2956); }

        void ClearPeak()
        {
            Noise = SpectrumTable.ReadDouble(2964);
        }

        public override void Copy(BaseMSPeak x)
        {
            base.Copy(x);
            Noise = ((NoiseMSPeak)x).Noise;
        }

        public override void Clear()
        {
            base.Clear();
            ClearPeak();
        }

        public override void Merge(MSPeak x, bool cumulateAbundances = true)
        {
            // These are the bounds of both peaks' accuracy windows before the mass moves.
            double low = Math.Min(Mass - Accuracy, x.Mass - x.Accuracy);
            double high = Math.Max(Mass + Accuracy, x.Mass + x.Accuracy);
            double a = Abund + x.Abund;
            if (cumulateAbundances)
            {
                // Abundances 1 and 3 at masses 100 and 102 give an abundance-weighted mass of
                // 101.5.
                if (!ExMath.IsZero(a))
                    Mass = (Mass * Abund + x.Mass * x.Abund) / a;
            }
            else if (x.Abund > Abund)
                Abund = x.Abund;

            if (cumulateAbundances)
                Abund = a;
            else
                Abund = Abund > x.Abund ? Abund : x.Abund;

            if (cumulateAbundances)
                Noise = Noise + ((NoiseMSPeak)x).Noise;
            else
                Noise = Noise > ((NoiseMSPeak)x).Noise ? Noise : ((NoiseMSPeak)x).Noise;

            // The accuracy is widened so the window around the new mass covers both old windows;
            // for low 99.9 and high 102.1 around 101.5, this gives 1.6.
            Accuracy = Math.Max(Math.Abs(Mass - low), Math.Abs(high - Mass));
            PeakFlags = PeakFlags & x.PeakFlags;
        }

        public override void Sum(BaseMSPeak x, bool normaliseAbundances, double normThis, double normX, ref double left, ref double right)
        {
            base.Sum(x, normaliseAbundances, normThis, normX, ref left, ref right);
            double noiseThis = normaliseAbundances ? Noise / normThis : Noise;
            // When there is no partner peak, only this peak's own noise is kept, normalised if
            // requested.
            if (x == null)
            {
                Noise = noiseThis;
                return;
            }

            double noiseX = normaliseAbundances ? ((NoiseMSPeak)x).Noise / normX : ((NoiseMSPeak)x).Noise;
            Noise = noiseThis + noiseX;
        }

        public override void Normalise(int norm, double left, double right, bool cumulateAbundances)
        {
            base.Normalise(norm, left, right, cumulateAbundances);
            // When not cumulating, the noise summed over norm spectra becomes a mean.
            Noise = cumulateAbundances ? Noise : Noise / norm;
        }

        public override long GetOccupiedMemory() => base.GetOccupiedMemory() + 4;
    }

    public class NoiseMSSpectrum : ShortMSSpectrum<NoiseMSPeak, HugePeakArray<NoiseMSPeak>>
    {
        public NoiseMSSpectrum() : base() { }

        protected override BaseMSSpectrum<NoiseMSPeak, HugePeakArray<NoiseMSPeak>> Alloc()
        {
            return new NoiseMSSpectrum();
        }
    }
}
