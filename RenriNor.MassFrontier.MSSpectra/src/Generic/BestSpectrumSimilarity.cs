/*
 * Holds a spectrum object together with its similarity score, as a record of a best match. Match
 * throws for any value above 1. Copy and Clear both write through that setter, so a copied score
 * is checked again, and Clear resets the pair to no spectrum with score 0.
 */
using System;
using RenriNor.MassFrontier.CommonInfo;
using RenriNor.Settings;
using RenriNor.Interfaces;
using System.Linq;
using System.Runtime.CompilerServices;


namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public class BestSpectrumSimilarity
    {
        #region VAR FIELDS
        private double _match;
        #endregion
        public BestSpectrumSimilarity()
        {
        }

        public object Spectrum { get; set; }
        public double Match
        {
            get
            {
                return _match;
            }
            set
            {
                // Only the upper bound is checked, so 1 itself is accepted.
                if (value > 1)
                {
                    throw (new Exception(string.Format("Match value have to be from range <0, 1>. New value is {0}", value)));
                }
                _match = value;
            }
        }

        public void Copy(BestSpectrumSimilarity x)
        {
            this.Spectrum = x.Spectrum;
            this.Match = x.Match;
        }

        public void Clear()
        {
            this.Spectrum = null;
            this.Match = 0;
        }
    }
}
