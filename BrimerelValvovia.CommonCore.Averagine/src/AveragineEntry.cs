using System;

namespace BrimerelValvovia.CommonCore.Averagine
{
    /// <summary>
    /// The isotope distribution of one averagine mass: intensities of the isotope peaks from the
    /// monoisotopic one up, the largest being 100.
    /// </summary>
    [Serializable]
    public class AveragineEntry
    {
        private double m_MonoisotopicMass;
        private double[] m_Intensities;

        /// <summary>An empty entry, returned when no table entry fits.</summary>
        public AveragineEntry() : this(0, 0.0)
        {
        }

        /// <summary>An entry of numberOfEntries peaks, all 0, at a mass.</summary>
        public AveragineEntry(int numberOfEntries, double monoisotopicMass)
        {
            m_Intensities = new double[numberOfEntries];
            m_MonoisotopicMass = monoisotopicMass;
        }

        /// <summary>Gets the mass of the entry.</summary>
        public double MonoisotopicMass
        {
            get { return m_MonoisotopicMass; }
        }

        /// <summary>Gets the number of isotope peaks.</summary>
        public int NumberOfEntries
        {
            get { return m_Intensities.Length; }
        }

        /// <summary>Sets the intensity of isotope peak index.</summary>
        public void AddValue(int index, double intensity)
        {
            m_Intensities[index] = intensity;
        }

        /// <summary>Gets the intensity of isotope peak index.</summary>
        public double GetIntensity(int index)
        {
            return m_Intensities[index];
        }

        /// <summary>Sets the intensity of isotope peak index.</summary>
        public void SetIntensity(double intensity, int index)
        {
            m_Intensities[index] = intensity;
        }
    }
}
