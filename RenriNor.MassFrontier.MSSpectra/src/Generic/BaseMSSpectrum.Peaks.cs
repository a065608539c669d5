/*
 * Indexer objects that a spectrum exposes as Mass, Abund, Accuracy, Resolution and Precision. Each
 * one reads or writes a single field of the i-th peak in the spectrum's current sort view. They
 * hold only a reference to the owning spectrum and no values of their own.
 */
using RenriNor.Helper;
using RenriNor.Interfaces;

namespace RenriNor.MassFrontier.MSSpectra.Generic {
    partial class BaseMSSpectrum<TPeak, TPeakList> {

    	public class MSPeakAccess {
    		protected BaseMSSpectrum<TPeak, TPeakList> spectrum;

    		protected MSPeakAccess(BaseMSSpectrum<TPeak, TPeakList> spec)
    		{
    			spectrum = spec;
    		}
    	}

    	public class MSPeakMass : MSPeakAccess {
    		internal MSPeakMass(BaseMSSpectrum<TPeak, TPeakList> spec) : base(spec) {}

    		public double this[int i]
    		{
    			get { return spectrum[i].Mass; }
    			set
    			{
    				spectrum.GetPeakRefernece(i).Mass = value;
    				// A new mass can break mass order, so LastSortedPeakIndex drops to 0. From
    				// then on the spectrum reports Unsorted and indexes by storage order until a
    				// sorted mode is selected again. MSPeakAbund does the same for abundance
    				// order.
    				spectrum.LastSortedPeakIndex = 0;
    			}
    		}
    	}

    	public class MSPeakAbund : MSPeakAccess {
    		internal MSPeakAbund(BaseMSSpectrum<TPeak, TPeakList> spec) : base(spec) {}

    		public double this[int i]
    		{
    			get { return spectrum[i].Abund; }
    			set
    			{
    				spectrum.GetPeakRefernece(i).Abund = value;
    				spectrum.LastSortedPeakIndex = 0;
    			}
    		}
    	}

    	public class MSPeakAccuracy : MSPeakAccess {
    		internal MSPeakAccuracy(BaseMSSpectrum<TPeak, TPeakList> spec) : base(spec) {}

    		public double this[int i]
    		{
    			get { return spectrum[i].Accuracy; }
    			// Accuracy does not take part in either sort order, so the sort state is left as
    			// it is.
    			set { spectrum.GetPeakRefernece(i).Accuracy = value; }
    		}
    	}

    	public class MSPeakResolution : MSPeakAccess {
    		internal MSPeakResolution(BaseMSSpectrum<TPeak, TPeakList> spec) : base(spec) {}

    		public double this[int i]
    		{
    			get { return spectrum[i].Resolution; }
    			set { spectrum.GetPeakRefernece(i).Resolution = value; }
    		}
    	}

    	public class MSPeakPrecision : MSPeakAccess {
    		internal MSPeakPrecision(BaseMSSpectrum<TPeak, TPeakList> spec) : base(spec) {}

    		public int this[int i]
    		{
    			get { return spectrum[i].Precision; }
    		}
    	}
    }
}
