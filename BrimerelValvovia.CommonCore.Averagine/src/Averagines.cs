using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using BrimerelValvovia.CommonCore.Data;
using BrimerelValvovia.CommonCore.Element;
using BrimerelValvovia.CommonCore.Averagine.Properties;
using Thread = System.Threading.Thread;



namespace BrimerelValvovia.CommonCore.Averagine
{
    /// <summary> This class represents a table of Averagine distributions.  </summary>
    /// 
    /// <remarks>
    /// An instance of this class represents a table of isotope distributions.
    /// You may use indeces to retrieve actual average distribution values.
    /// This table may be saved and retrieved from streams in binary form. </remarks>
    /// 
    /// <seealso cref="AveragineEntry(int, double)"/>
    [Serializable]
    public class Averagines
    {
        #region Private class variables

        [OptionalField]
        private const int defaultResolution = 44500;  // Averagine table resolution


        [OptionalField]
        internal uint m_VersionID = 1;
        private String m_FriendlyName;                          //  Friendly name for averagine parameters
        [XmlArrayItem(typeof(ElementRatio))]
        private ArrayList m_Elements;                           //  Averagine Elements
        private double m_MaximumMass;                           //  Maximum mass of averagine table
        private int m_MassIncrement;                            //  Mass step between entries
        private double m_AveragineMolecularWeight;              //  MW of a single averagine unit
        [XmlArrayItem(typeof(AveragineEntry))]
        private ArrayList m_AveragineEntries;                   //  Averagine mass table entries

        #endregion Private class variables


        #region Public class properties

        /// <summary> Gets the number of elements in averagine. </summary> 
        public int NumberOfElements
        {
            get { return m_Elements.Count; }
        }

        /// <summary> Gets or sets the friendly name for this table.  Expect things
        /// like P-Select-01.a or P-Full-07.b </summary> 
        public String FriendlyName
        {
            get { return m_FriendlyName; }
            set { m_FriendlyName = value; }
        }

        /// <summary> Gets or sets the max mass of averagine table. </summary> 
        public double MaximumMass
        {
            get { return m_MaximumMass; }
            set { m_MaximumMass = value; }
        }

        /// <summary> Gets or sets the mass step between entries. </summary> 
        public int MassIncrement
        {
            get { return m_MassIncrement; }
            set { m_MassIncrement = value; }
        }

        #endregion Public Class Properties


        #region Constructor

        /// <summary> Returns an <see cref="Averagines"/> object. You may pass
        /// presimulated object into <see cref="SaveTable(String)"/> </summary> 
        public Averagines()
        {
            m_FriendlyName = string.Empty;                   //  Initialize friendly name to format
            m_Elements = new ArrayList(10);                 //  Initialize element list
            m_MaximumMass = 5000.0;                         //  Set maximum mass
            // With these defaults the loop yields entries at 500, 1000 up to 5000, ten in all,
            // plus the mass-0 entry.
            m_MassIncrement = 500;                          //  Set mass increment between table entries
            m_AveragineEntries = new ArrayList(200);        //  Allocate averagine entries
        }

        #endregion Constructor


		    #region External Functions
		    public enum CustomElementType
		    {
			    Peptide =0,
				Nucleotid,
				CarboHydrate,
		    }

        #endregion



        #region Public Class functions


        /// <summary> Return pointer to a particular element. </summary> 
        /// <param name="ii"> Index of an element </param>
        /// 
        /// <returns>The ElementRatio.</returns>
        public ElementRatio GetElement(int ii)
        {
            return (ElementRatio)m_Elements[ii];
        }


        /// <summary> Method that tries to create an averagine object below. </summary>
        /// 
        /// <param name="fileName"> Name of the averagine table. </param>
        /// 
        /// <returns> A new instance of <see cref="Averagines"/> class. </returns>
        /// 
        /// <exception cref="FileNotFoundException">
        /// The table has not been found.
        /// </exception>
        public static Averagines CreateObject(String fileName)
        {
            // Create new formatter object
            BinaryFormatter formatter = new BinaryFormatter();

            // Create molecule object from file
            FileStream avgStream = null;
            try
            {
                avgStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                return (Averagines)formatter.Deserialize(avgStream);
            }
            finally
            {
                // The stream is closed even when deserialization throws.
                avgStream?.Close();
            }
        }

        public static Averagines CreateObjectFromSoap(String fileName)
        {
            // Create new formatter object
            SoapFormatter formatter = new SoapFormatter();

            // Create formula object from file
            FileStream avgStream = null;
            try
            {
                // The SOAP load opens the file exclusively, while the binary load lets other
                // readers share it.
                avgStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                return (Averagines)formatter.Deserialize(avgStream);
            }
            finally
            {
                avgStream?.Close();
            }
        }


        /// <summary> Method that loads your averagine from the embedded
        /// resources. In that way you will not have to generate averagine
        /// tables manually. </summary>
        /// 
        /// <returns> A a new instance of the Averagine class.  </returns>
        public static Averagines CreateObject()
        {
            Stream averagineTable = null;

            try
            {
                // The table is deserialized from the embedded resource bytes, so no file is
                // needed.
                averagineTable = new MemoryStream(Resources.averagineTable);
                BinaryFormatter formatter = new BinaryFormatter();
                return (Averagines)formatter.Deserialize(averagineTable);
            }
            finally
            {
                averagineTable?.Close();
            }
        }


        /// <summary> Initialize parameters of class <see cref="Averagines"/>. </summary>
        /// 
        /// <param name="friendlyName"> A friendly name for this averagine table. </param>
        /// <param name="maxMass"> The maximum mass of the averagine table. </param>
        /// <param name="massIncrement"> The mass increment between table entries. </param>
        public void InitializeTable(String friendlyName, int maxMass, int massIncrement)
        {
            FriendlyName = friendlyName;
            // The integer maximum mass is widened to double. The loop compares it against mass
            // steps of the same integer increment.
            MaximumMass = maxMass;
            MassIncrement = massIncrement;
        }


        /// <summary> Method adds default peptide elements to an averagine. </summary>
        public void AddAveragineElements()
        {
            // Appends the peptide ratios; repeated calls add duplicate elements.
            AddCustomElements(GetCustomElements(Averagines.CustomElementType.Peptide));
        }


        /// <summary> Method adds custom elements to an averagine. </summary>
        ///
        /// <param name="elements"> Your elements. </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// A <paramref name="elements"/> is null.
        /// </exception>
        public void AddCustomElements(IEnumerable<ElementRatio> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            // Add elements to the list one by one
            foreach (var elementRatio in elements)
            {
                // Copies each ratio, because later steps write atomic weights and counts into the
                // stored objects and the caller's objects must stay unchanged.
                var newRatio = new ElementRatio(elementRatio.Element, elementRatio.Occurrence);
                m_Elements.Add(newRatio);
            }
        }


        /// <summary> Method that initializes empty table with some default element ratios. </summary>
        /// 
        /// <param name="type"> An averagine type. </param>
        /// 
        /// <returns> A list of class <see cref="ElementRatio"/> </returns>
        public List<ElementRatio> GetCustomElements(CustomElementType type)
        {
            var results = new List<ElementRatio>(5);

            // A type outside the three listed values returns an empty list.
            switch (type)
            {
                case CustomElementType.Peptide:

                    results.Add(new ElementRatio("C", 4.9384));
                    results.Add(new ElementRatio("H", 7.7583));
                    results.Add(new ElementRatio("N", 1.3577));
                    results.Add(new ElementRatio("O", 1.4773));
                    results.Add(new ElementRatio("S", 0.0417));
                    break;

                case CustomElementType.Nucleotid:

                    results.Add(new ElementRatio("C", 3.0551));
                    results.Add(new ElementRatio("H", 3.8090));
                    results.Add(new ElementRatio("N", 1.1903));
                    results.Add(new ElementRatio("O", 2.0632));
                    results.Add(new ElementRatio("P", 0.3174));
                    break;


                case CustomElementType.CarboHydrate:

                    results.Add(new ElementRatio("C", 3.3321599));
                    results.Add(new ElementRatio("H", 6.6643198));
                    results.Add(new ElementRatio("O", 3.3321599));
                    break;
            }

            return results;
        }

        /// <summary>
        /// Generates the averagine table of isotopic distributions using default options.
        /// </summary>
        /// <remarks>*WARNING: Averagine table generation is very processor intensive.</remarks>
        public void CreateTable()
        {
            CreateTable(new AveraginePerformanceOptions());
        }


        /// <summary> Method that Creates the averagine table by
        ///  calculating distributions at masses specified by
        ///  prevoiusly set member variables. </summary>
        /// <param name="options">The performance and CPU Optimization options to use while generating this averagine table.</param>
        /// <remarks>*WARNING: Averagine table generation is very processor intensive.</remarks>
        public double CreateTable(AveraginePerformanceOptions options, bool useProteinElements = false)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (options.AutoEstimate)
            {
                // Sets table-wide options from the maximum mass before any per-entry estimate is
                // made.
                options.EstimateOptionsAtMass(m_MaximumMass);
            }


            // start calculating distributions.  start at 0 (where it sets element stats
            // and the proper amount of neutrons for a given isotope
            var simulatedAveragine = 0.0;

            ElementTableBase et;
            if (useProteinElements) 
            {
                et = new ProteinElements();
            }
            else
            {
                et = new RepresentativeElements();
            }

            if (options.UseCustomCarbonRatio)
            {
                var customElements = new CustomElements(et);
                ElementIsotopes ei = ((ElementTableBase)customElements).FindIsotopes("C");
                var perc = ei.AbundanceArray();
                // Rewrites carbon to two isotopes: the third slot is zeroed and the first takes
                // the remainder. For example, Carbon13Percent 1.1 gives 0.011 and 0.989. The
                // abundance array must hold at least three entries.
                perc[2] = 0;
                perc[1] = options.Carbon13Percent/100.0;
                perc[0] = 1 - perc[1];
                ei.AbundanceArray(perc);
                customElements.ReplaceElement(ei);
                // Parse tables are rebuilt after the replacement, so the modified carbon is used.
                customElements.MakeParseTables();
                et = customElements;
            }

            var sim = new Simulation
            {
                AbundanceData = et
            };

            // Must run before the molecular weight sum, since it fills the atomic weight of every
            // element.
            CalculateWeights(sim);
            // Sorting must come before CalcMonoIsoComp runs, because the greedy fill there adds
            // atoms in list order.
            m_Elements.Sort(); //  Sort them to make caching distribution as good as we can
            // Entry zero is a mass-0 placeholder with all intensity on the first peak. The lookups
            // start scanning at index 1, so this entry only ever serves as a lower bound.
            var aeWater = new AveragineEntry(4, simulatedAveragine);
            aeWater.AddValue(0, 100);
            aeWater.AddValue(1, 0);
            aeWater.AddValue(2, 0);
            aeWater.AddValue(3, 0);
            m_AveragineEntries.Add(aeWater);
            // This adds onto the current value rather than assigning it, so it only equals one
            // unit's weight when it starts at zero.
            foreach (ElementRatio elem in m_Elements) //  Calculate molecular weight
                m_AveragineMolecularWeight += elem.m_AtomicWeight * elem.m_Occurence;

            List<AveragineEntryCreator> isfs = new List<AveragineEntryCreator>();
            // Without AutoEstimate this is true only when the increment equals the maximum, which
            // yields a single entry. That entry is then allowed to simulate in parallel
            // internally.
            bool singleMass = m_MassIncrement == m_MaximumMass;
            int largestWorkerCount = options.WorkersToQueue;
            // Assign each entry
            for (simulatedAveragine = m_MassIncrement; simulatedAveragine <= m_MaximumMass; simulatedAveragine += m_MassIncrement)
            {
                // Without AutoEstimate every worker shares this one options instance. With it,
                // each entry gets a clone so that per-mass estimates do not alter the caller's
                // options.
                AveraginePerformanceOptions workerOptions = options;

                double maxSimulatedMass = m_MaximumMass;

                if (options.AutoEstimate)
                {
                    workerOptions = (AveraginePerformanceOptions)options.Clone();
                    workerOptions.EstimateOptionsAtMass(simulatedAveragine);
                    // The worker pool is sized to the largest count any single mass asked for.
                    largestWorkerCount = Math.Max(largestWorkerCount, workerOptions.WorkersToQueue);

                    // Rounds the mass up to the next multiple of 10000, for example 12345 gives
                    // 20000, 5000 gives 10000 and 10000 stays 10000. The isotope reduction below
                    // then works from that bracket instead of the table maximum.
                    maxSimulatedMass = ((int)simulatedAveragine + 9999) / 10000 * 10000;
                }

                // calculate composition
                string averagineCompostion = CalcMonoIsoComp(simulatedAveragine);

                // Computed as long because a few thousand millions would overflow an int.
                long neutrons = workerOptions.MillionsOfIsotopes * 1000000L;

                if (workerOptions.ReduceIsotopesForLowerMasses)
                {
                    // Halves the isotope count once per HalfIsotopesMassStep below the bracket
                    // mass. For example, a bracket of 10000, a mass of 5000 and a step of 2500
                    // give 2 iterations and a divisor of 4, so 10 million becomes 2.5 million.
                    double iterations = (maxSimulatedMass - simulatedAveragine) / workerOptions.HalfIsotopesMassStep;
                    double amountReduction = Math.Pow(2, iterations);

                    neutrons = (long)(neutrons / amountReduction);
                }

                isfs.Add(new AveragineEntryCreator { ElementTable = et, Formula = averagineCompostion, Mass = simulatedAveragine, Options = workerOptions, Isotopes = neutrons, SimulateUseParallel = singleMass, DefaultResolution = defaultResolution });
            }

            var pst = new ParallelSmallTasks();
            // One worker means the entries run one after another.
            pst.MaxWorkers = options.UseParallelCode ? largestWorkerCount : 1 ;

            // Workers run largest mass first, and the array is reversed back afterwards. The
            // entries are then appended in ascending mass, which the lookup methods below depend
            // on.
            var results = isfs.ToArray();
            // Important to reverse the array so that the largest items are first.

            Array.Reverse(results);

            // Make sure we start from pristine caches this time
            // Important especially between sizeable versus fast tasks
            Simulation.ClearCaches();

            pst.RunInParallel(results);

            Simulation.ClearCaches();
            
            // Go back to smaller versus larger size order so that the ordering is correct,
            // and small averagines are not all waiting on excessively large high accuracy averagine entries.
            // Also, this change is useful to ensure that the last thing completed is consuming processor resources.
            Array.Reverse(results);

            // Once the work is all concluded, add the entries.

            var lastCompleteMass = 0.0;
            // Flips to true at the first entry whose absolute MassError is 0.5 or more. After
            // that, lastCompleteMass is frozen at the mass just below that entry, and it stays 0
            // if the very first entry misses.
            var allSuccess = false;
            foreach (var worker in results)
            {
                // We have to turn our averagine entry 
                // back into an object we can use
                m_AveragineEntries.Add(worker.Entry);

                // If it is still below 0.5 of prediction, we have room for improvement.
                // once it fails, we can tell the user what the most likely successful resolution is
                if (!allSuccess)
                {
                    if (Math.Abs(worker.MassError) < 0.5)
                    {
                        lastCompleteMass = worker.Mass;
                    }
                    else
                    {
                        allSuccess = true;
                    }
                }

            }

            return lastCompleteMass;
        }


        /// <summary> Auxiliary method for calculating isotopic distribution</summary>
        /// 
        /// <param name="s"> A simulation object. </param>
        private void CalculateWeights(Simulation s)
        {
            foreach (ElementRatio elem in m_Elements)
            {
                // An element with an empty name stops the loop. Elements after it keep whatever
                // atomic weight they already had.
                if (elem.m_Element.Length == 0)
                    return;
                // Each element is analysed alone as a neutral species without water. Its
                // LargestIsotopeMass becomes the weight used in all composition sums.
                s.IsPeptide = false;				// Do not calculate water
                s.AddWater = false;
                s.Charge = 0;						// Calculate neutral molecule
                s.ChargeWidth = 0;
                s.FormulaToSimulate = elem.Element;
                FormulaStatistics stats = s.Analyze();

                elem.m_AtomicWeight = stats.LargestIsotopeMass;
            }
        }

        /// <summary> Method that saves averagine table into prespecified file. </summary>
        /// 
        /// <param name="averaginePath">
        /// The full file name for saving data.
        /// </param>
        public void SaveTable(String averaginePath)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (var fs = new FileStream(averaginePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(fs, this);
            }
        }

        public void SaveSoapTable(String averaginePath)
        {
            SoapFormatter formatter = new SoapFormatter();
            FileStream fs = null;
            try
            {
                fs = new FileStream(averaginePath, FileMode.Create, FileAccess.Write, FileShare.None);
                formatter.Serialize(fs, this);
            }
            finally
            {
                fs?.Close();
            }
        }


        /// <summary> Method that calculates monoisotopic composition for a given mass.</summary>
        /// 
        /// <param name="mass"> Mass of a compund. </param>
        /// 
        /// <returns>
        /// A string representing element composition of a compound.
        /// </returns>
        internal string CalcMonoIsoComp(double mass)
        {
            var formula = string.Empty;

            // Number of averagine units in the mass. Each element count starts as the truncated
            // unit count times its ratio, for example 9.0 units with carbon at 4.9384 gives 44.
            double numAU = mass / m_AveragineMolecularWeight;
            //  Set initial numbers of elements
            foreach (ElementRatio elem in m_Elements)
                elem.m_IntOccurences = (int)(numAU * elem.Occurrence);
            //  Iterate over all elements
            foreach (ElementRatio elem in m_Elements)
            {
                // The remaining mass is filled greedily with whole atoms of each element in turn.
                // Later elements only get what earlier ones left over.
                double massRest = mass - CalculateWeight();
                int numDelta = (int)(massRest / elem.AtomicWeight);
                //  Increase element number if we can
                if (numDelta > 0)
                {
                    elem.IntOccurences += numDelta;
                    CalculateWeight();
                }
            }

            var output = new StringBuilder();
            output.AppendFormat("Best match for mass {0}: ", mass);
            Trace.Write(output);
            foreach (ElementRatio elem in m_Elements)
            {
                // The builder is reused; setting the length to zero clears it before each element.
                output.Length = 0;
                // Each element adds "symbol count " with a trailing space, so the formula ends in
                // a space.
                output.AppendFormat("{0}{1} ", elem.Element, elem.IntOccurences);
                Trace.Write(output);
                formula += output;
            }
            output.Length = 0;
            output.AppendFormat("Real mass: {0}", CalculateWeight());
            Trace.WriteLine(output);

            return formula;
        }


        /// <summary> Auxiliary method for calculating isotopic distribution. </summary>
        /// 
        /// <returns> A weight. </returns>
        private double CalculateWeight()
        {
            double weight = 0.0;
            foreach (ElementRatio elem in m_Elements)
                weight += elem.m_IntOccurences * elem.m_AtomicWeight;
            return weight;
        }

        /// <summary> Method that returns isotopic distribution at a given mass.
        /// If an exact entry cannot be found, the user gets the lover mass entry.</summary>
        /// 
        /// <param name="mass"> The mass of a compound. </param>
        /// 
        /// <returns> An instance of the <see cref="AveragineEntry"/> class. </returns>
        public AveragineEntry GetLowerAveragineDistribution(double mass)
        {
            AveragineEntry averagine = new AveragineEntry();
            int i;
            // Returns the entry just before the first entry heavier than the mass. A mass equal to
            // an entry's mass returns that entry. A mass at or above the last entry's mass gets a
            // new empty AveragineEntry.
            for (i = 1; i < m_AveragineEntries.Count; i++)
            {
                var aveEntry = (AveragineEntry)m_AveragineEntries[i];
                if (mass < aveEntry.MonoisotopicMass) 
                {
                    averagine = (AveragineEntry)m_AveragineEntries[i - 1];
                    break;
                }
            }
            return averagine;                       //  Exact distribution has not been found
        }


        /// <summary> Method that returns isotopic distribution at a given mass.
        /// If an exact entry cannot be found, the user gets the higher mass entry.</summary>
        /// 
        /// <param name="mass"> The mass of a compound. </param>
        /// 
        /// <returns> An instance of the <see cref="AveragineEntry"/> class. </returns>
        public AveragineEntry GetUpperAveragineDistribution(double mass)
        {
            AveragineEntry averagine = new AveragineEntry();
            int i;
            // Returns the first entry strictly heavier than the mass, so an exact match returns
            // the next entry up. Beyond the table a new empty entry is returned.
            for (i = 1; i < m_AveragineEntries.Count; i++)
            {
                var aveEntry = (AveragineEntry)m_AveragineEntries[i];
                if (mass < aveEntry.MonoisotopicMass)
                {
                    averagine = aveEntry;
                    break;
                }
            }
            return averagine;                       //  Exact distribution has not been found
        }


        /// <summary> Method that returns isotopic distribution at a given mass.
        /// If an exact entry cannot be found, the user gets an interpolated average.</summary>
        /// 
        /// <param name="mass"> The mass of a compound. </param>
        /// 
        /// <returns> An instance of the <see cref="AveragineEntry"/> class. </returns>
        public AveragineEntry GetInterpolatedAveragineDistribution(double mass)
        {
            AveragineEntry lowerAvg = GetLowerAveragineDistribution(mass);			// Lower bounding average mass
            AveragineEntry upperAvg = GetUpperAveragineDistribution(mass);			// Upper bounding average mass
            // Only peaks present in both bounding entries are interpolated.
            var length = Math.Min(upperAvg.NumberOfEntries, lowerAvg.NumberOfEntries);
            var avge = new AveragineEntry(length, mass);								// Interpolation result

            int ii;
            double peakMax = 0;
            //  Calculate interpolation in each of the points
            for (ii = 0; ii < length; ii++)
            {
                // Linear interpolation between the bounding masses. For example, lower 1000 at
                // intensity 100, upper 1500 at 80 and mass 1200 give a fraction of 0.4 and an
                // intensity of 92.
                double newIntens = lowerAvg.GetIntensity(ii) - ((lowerAvg.GetIntensity(ii) - upperAvg.GetIntensity(ii)) * (mass - lowerAvg.MonoisotopicMass) / (upperAvg.MonoisotopicMass - lowerAvg.MonoisotopicMass));
                if (newIntens > peakMax)
                    peakMax = newIntens;
                avge.SetIntensity(newIntens, ii);
            }
            //  Normalize
            for (ii = 0; ii < length; ii++)
                avge.SetIntensity((avge.GetIntensity(ii)) * 100 / peakMax, ii);
            return avge;
        }


        #endregion Public Class Functions

    }
}
