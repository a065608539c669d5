/*
 * Describes a precursor ion as an m/z value plus one entry per activation step, held in three
 * parallel arrays: activation type, relative energy and absolute energy. Constructors that receive
 * no absolute energies fill that array with NaN, and ToString uses NaN to decide which energy to
 * print for a single entry. Items, Equals and ToString walk the arrays by a shared index, so they
 * depend on all three arrays having the same length. Equality compares the mass and every array
 * element, while the hash uses only the mass, so equal instances always hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RenriNor.Helper;


namespace RenriNor.MassFrontier.MSSpectra.Generic
{
    public class SimplePrecursorInfo
    {
        /// <summary>
        /// Mass of the Precursor
        /// </summary>
        double _mass;
        /// <summary>
        /// Parallel to _relEnergy and _absEnergy: index i of each array describes the same
        /// activation step.
        /// </summary>
        RenriNor.Helper.IonActivation[] _types;
        double[] _absEnergy;
        double[] _relEnergy;

        /// <summary>
        /// Array.Resize on a null reference allocates a new one-element array, which is how each
        /// field gets created here; the absolute energy is set to NaN, which ToString treats as
        /// absent.
        /// </summary>
        public SimplePrecursorInfo(double precursorMZ, IonActivation energyType, double relEnergy)
        {
            _mass = precursorMZ;
            Array.Resize(ref _types, 1);
            _types[0] = energyType;
            Array.Resize(ref _relEnergy, 1);
            Array.Resize(ref _absEnergy, 1);
            _relEnergy[0] = relEnergy;
            _absEnergy[0] = double.NaN;
        }
        public SimplePrecursorInfo(double precursorMZ, IEnumerable<IonActivation> energyTypes, IEnumerable<double> relEnergies)
        {
            // Count() enumerates each sequence once for this check and ToArray enumerates it
            // again, so lazy sequences are evaluated twice.
            if(energyTypes.Count() != relEnergies.Count())
                throw new ArgumentException("Both parameters energyTypes and relEnergies have to have identical length.");

            _mass = precursorMZ;
            _types = energyTypes.ToArray();
            _relEnergy = relEnergies.ToArray();
            // Resize again allocates from null; every slot is then set to NaN, because a new
            // double array would otherwise hold 0, which reads as a real energy.
            Array.Resize(ref _absEnergy, _relEnergy.Length);
            for (int i = 0; i < _absEnergy.Length; i++)
                _absEnergy[i] = double.NaN;

        }
        public SimplePrecursorInfo(double precursorMZ, IEnumerable<IonActivation> energyTypes, IEnumerable<double> relEnergies, IEnumerable<double> absEnergies)
        {
            if (energyTypes.Count() != relEnergies.Count())
                throw new ArgumentException("Both parameters energyTypes and relEnergies have to have identical length.");

            _mass = precursorMZ;
            _types = energyTypes.ToArray();
            _relEnergy = relEnergies.ToArray();
            _absEnergy = absEnergies.ToArray();

        }

        public int Count
        {
            get { return _types.Length; }
        }

        /// <summary>
        /// Lazily yields one (type, relative, absolute) tuple per step on each enumeration, reading
        /// the arrays as they are at that moment.
        /// </summary>
        public IEnumerable<Tuple<IonActivation, double, double>> Items
        {
            get 
            {
                for (int i = 0; i < _types.Length; i++)
                {
                    yield return Tuple.Create(_types[i], _relEnergy[i], _absEnergy[i]);
                }
            }
        }

        public double Mass
        {
            get { return _mass; }
        }

        /// <summary>
        /// Returns the backing array itself through the read-only interface, not a copy.
        /// </summary>
        public IReadOnlyList<IonActivation> IonActivation { 
            get { return _types;}
        }

        public IReadOnlyList<double> RelEnergy {
            get { return _relEnergy; }
        }

        public IReadOnlyList<double> AbsEnergy {
            get { return _absEnergy; }
        }

        /// <summary>
        /// Exact double comparison; NaN energies count as equal to each other, while a NaN mass
        /// never equals anything.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SimplePrecursorInfo))
                return false;
            SimplePrecursorInfo spi = (SimplePrecursorInfo)obj;
            // Lengths are checked first so the element loops below can index spi's arrays without
            // going out of range; Mass is compared with !=, which is why a NaN mass fails here.
            if (Mass != spi.Mass ||
                _types.Length != spi._types.Length ||
                _relEnergy.Length != spi._relEnergy.Length ||
                _absEnergy.Length != spi._absEnergy.Length)
                return false;
            for (int i = 0; i < _types.Length; i++)
                if (_types[i] != spi._types[i])
                    return false;
            for (int i = 0; i < _relEnergy.Length; i++)
                if (!_relEnergy[i].Equals(spi._relEnergy[i]))
                    return false;
            for (int i = 0; i < _absEnergy.Length; i++)
                if (!_absEnergy[i].Equals(spi._absEnergy[i]))
                    return false;
            return true;
        }


        public override string ToString()
        {
            // With no activation entries only the mass is printed.
            if (_types.Length == 0)
                return String.Format("M: {0}", Mass);
            else if (_types.Length == 1)
            {
                // With one entry a NaN energy is left out: mass 500, relative 35 and absolute NaN
                // print "M: 500 E: 35" followed by the activation type and the Normalized unit.
                if (double.IsNaN(_absEnergy[0]))
                    return String.Format("M: {0} E: {3} {1} {2}", Mass, _types[0], RenriNor.Helper.EnergyUnit.Normalized, _relEnergy[0]);
                else if (double.IsNaN(_relEnergy[0])) 
                    return String.Format("M: {0} E: {3} {1} {2}", Mass, _types[0], RenriNor.Helper.EnergyUnit.Absolute, _absEnergy[0]);
                else
                    return String.Format("M: {0} E: {3} {1} {2}/{4} {1} {5}", Mass, _types[0], RenriNor.Helper.EnergyUnit.Normalized, _relEnergy[0], _absEnergy[0], RenriNor.Helper.EnergyUnit.Absolute);
            }
            else
            {
                // With several entries NaN is not filtered: each step prints both energies, so a
                // missing absolute energy appears as NaN.
                StringBuilder sb = new StringBuilder();
                sb.Append(String.Format("M: {0}", Mass));
                for (int i = 0; i < _types.Length; i++)
                    sb.Append(String.Format(" E: {2} {0} {1}/{3} {0} {4}", _types[i], RenriNor.Helper.EnergyUnit.Normalized, _relEnergy[i], _absEnergy[i], RenriNor.Helper.EnergyUnit.Absolute));
                return sb.ToString();
            }
        }
        public override int GetHashCode()
        {
            // Hashing only the mass keeps equal objects in the same bucket; instances that differ
            // only in their energies share a hash code.
            return Mass.GetHashCode();
        }
    }
}
