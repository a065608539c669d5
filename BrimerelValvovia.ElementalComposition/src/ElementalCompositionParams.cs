/*
 * Holds every elemental composition search setting as plain settable properties and persists them
 * as XML. Clone gives a copy, Save serializes this instance to a file, and Load deserializes a
 * file into a temporary instance and copies its values back onto this one. ElementalCalculator
 * reads these settings for each peak, overwrites many of them with defaults, and sets Mass and
 * ScanNumber before each search.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using BrimerelValvovia.CommonCore.Data.Business;
using BrimerelValvovia.ElementalComposition.Interfaces;

namespace BrimerelValvovia.ElementalComposition
{
    public class ElementalCompositionParams : IElementalCompositionParams, ICloneable
    {
        #region Properties

        public bool AbsoluteIntensityError
        {
            get;
            set;
        }

        public double RDBMax
        {
            get;
            set;
        }

        public double RDBMin
        {
            get;
            set;
        }

        public double MassTolerance
        {
            get;
            set;
        }

        public int Charge
        {
            get;
            set;
        }

        /// <summary>
        /// ElementalCalculator maps 0, 1 and 2 to Mmu, Ppm and Amu; other codes leave the tolerance
        /// mode at its default.
        /// </summary>
        public int MassToleranceUnit
        {
            get;
            set;
        }

        public int NitrogenRuleToUse
        {
            get;
            set;
        }

        /// <summary>
        /// Used as the resolution when the scan has no positive resolution at the peak's index.
        /// </summary>
        public int ResolvingPower
        {
            get;
            set;
        }

        /// <summary>
        /// Caps the results kept per peak and sets the minimum for KeepBest in the search
        /// parameters.
        /// </summary>
        public int MaxResults
        {
            get;
            set;
        }

        public int NormalizationMode
        {
            get;
            set;
        }

        public int MissingPacketPenaltyMode
        {
            get;
            set;
        }

        public int CentroidAlgorithm
        {
            get;
            set;
        }

        public double IntensityThresholdPercentTheory
        {
            get;
            set;
        }

        public double ExpectedMassError
        {
            get;
            set;
        }

        public double ExpectedIntensityError
        {
            get;
            set;
        }

        public double HundredFitExpectedError
        {
            get;
            set;
        }

        public bool AutomaticIntensityThreshold
        {
            get;
            set;
        }

        public bool WeightMassErrorByAbundance
        {
            get;
            set;
        }

        public bool WeightIntensityErrorByAbundance
        {
            get;
            set;
        }

        public double ZeroFitExpectedError
        {
            get;
            set;
        }

        public bool UseRepresentativeElements
        {
            get;
            set;
        }

        public int KeepBest
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the calculator to each peak's label mass before that peak's search.
        /// </summary>
        public double Mass
        {
            get;
            set;
        }

        public int ScanNumber
        {
            get;
            set;
        }
        #endregion

        public object Clone()
        {
            // All properties are bool, int or double, so the memberwise copy shares no state with
            // the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Loads the ser parameters.
        /// </summary>
        /// <param name="fileName">
        /// The fileName.
        /// </param>
        public void LoadElementalComposition(string fileName)
        {
            // A blank name or a missing file returns without changing anything or raising an
            // error.
            if(String.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
            {
                return;
            }

            // Read sharing lets other readers open the file at the same time, and any I/O error
            // from opening it goes to the caller.
            using (System.IO.Stream streamObj =
                System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(ElementalCompositionParams));
               // Values are copied onto this instance instead of replacing it, so existing
               // references see the loaded settings; ScanNumber is not restored from the file.
               // A malformed file leaves the current settings unchanged, as a missing one does.
               IElementalCompositionParams parameters;
               try
               {
                   // XmlSerializer reports malformed XML as InvalidOperationException, which is
                   // caught below.
                   parameters = (IElementalCompositionParams)mySerializer.Deserialize(streamObj);
               }
               catch (InvalidOperationException)
               {
                   return;
               }

                // Each property is copied by hand, so a property added to the class is written by
                // Save but not restored here unless it is also added to this list.
                this.RDBMax = parameters.RDBMax;
                this.RDBMin = parameters.RDBMin;
                this.MassTolerance = parameters.MassTolerance;
                this.Charge = parameters.Charge;
                this.MassToleranceUnit = parameters.MassToleranceUnit;
                this.NitrogenRuleToUse = parameters.NitrogenRuleToUse;
                this.ResolvingPower = parameters.ResolvingPower;
                this.MaxResults = parameters.MaxResults;
                this.NormalizationMode = parameters.NormalizationMode;
                this.MissingPacketPenaltyMode = parameters.MissingPacketPenaltyMode;
                this.CentroidAlgorithm = parameters.CentroidAlgorithm;
                this.IntensityThresholdPercentTheory = parameters.IntensityThresholdPercentTheory;
                this.ExpectedMassError = parameters.ExpectedMassError;
                this.ExpectedIntensityError = parameters.ExpectedIntensityError;
                this.HundredFitExpectedError = parameters.HundredFitExpectedError;
                this.AutomaticIntensityThreshold = parameters.AutomaticIntensityThreshold;
                this.AbsoluteIntensityError = parameters.AbsoluteIntensityError;
                this.WeightMassErrorByAbundance = parameters.WeightMassErrorByAbundance;
                this.WeightIntensityErrorByAbundance = parameters.WeightIntensityErrorByAbundance;
                this.ZeroFitExpectedError = parameters.ZeroFitExpectedError;
                this.UseRepresentativeElements = parameters.UseRepresentativeElements;
                this.KeepBest = parameters.KeepBest;
                this.Mass = parameters.Mass;
            }
         }

        /// <summary>
        /// Saves the ser parameters.
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        public void SaveElementalComposition(string fileName)
        {
            // A blank name is ignored silently.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }

            FileInfo aFile = new FileInfo(fileName);

            // FileMode.Create overwrites an existing file's contents or creates a new file.
            using (Stream streamObj = aFile.Open(FileMode.Create, FileAccess.Write))
            {                
                XmlSerializer mySerializer = new XmlSerializer(typeof(ElementalCompositionParams));
                // Every public read-write property is written, including Mass and ScanNumber.
                mySerializer.Serialize(streamObj, this);
            }
        }
    }
}
