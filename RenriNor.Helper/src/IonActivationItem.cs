/*
 * Holds one ion activation kind with an optional relative value (printed as NCE) and an optional
 * absolute value (printed as eV), using double.MinValue as the marker for an unset value. The Has*
 * and IsDefined properties check both that marker and the Unknown activation, and ToString builds
 * on those checks. Every setter raises PropertyChanged, including the setters called from the
 * constructors and from LoadFromStream100. SaveToStream100 and LoadFromStream100 use the same
 * fixed 20-byte layout and must stay in step.
 */
using RenriNor.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RenriNor.Helper
{
    /// <summary>
    /// Struct that holds a IonActivation information.
    /// </summary>
    public struct IonActivationItem: INotifyPropertyChanged
    {
        #region Fields
        private IonActivation _ionActivation;
        private double _absoluteValue;
        private double _relativeValue;
        #endregion
        #region Defaults
        /// <summary>
        /// The default undefined value for override.
        /// </summary>
        public const double UndefinedValue = double.MinValue;
        #endregion
        #region Constructors
        /// <summary>
        /// The ": this()" call zero-initializes every field first, which C# requires before a
        /// struct constructor may call property setters; both values then start as UndefinedValue.
        /// </summary>
        public IonActivationItem(IonActivation ionActivation)
            : this()
        {
            this.IonActivation = ionActivation;
            this.AbsoluteValue = UndefinedValue;
            this.RelativeValue = UndefinedValue;
        }
        /// <summary>
        /// Takes the relative value before the absolute one, the reverse of the order in which the
        /// body assigns them and in which SaveToStream100 writes them.
        /// </summary>
        public IonActivationItem(IonActivation ionActivation, double relativeValue, double absoluteValue)
            : this()
        {
            this.IonActivation = ionActivation;
            this.AbsoluteValue = absoluteValue;
            this.RelativeValue = relativeValue;
        }
        #endregion
        #region Properties
        #region IonActivation
        /// <summary>
        /// Maps each IonActivation to its numeric value.
        /// </summary>
        internal static readonly Dictionary<IonActivation, int> EnergyTypes = ((IEnumerable<IonActivation>)Enum.GetValues(
            typeof(IonActivation))).ToDictionary(x => x, y => (int)y);
        /// <summary>
        /// Returns the IonActivation.
        /// </summary>
        public IonActivation IonActivation
        {
            get
            {
                return this._ionActivation;
            }
            set
            {
                this._ionActivation = value;
                OnPropertyChanged("IonActivation");
            }
        }
        #endregion
        #region AbsoluteValue
        /// <summary>
        /// Returns the abolute value as configured in the source: currently always eV.
        /// </summary>
        [DefaultValue(UndefinedValue)]
        public double AbsoluteValue
        {
            get
            {
                return this._absoluteValue;
            }
            set
            {
                this._absoluteValue = value;
                OnPropertyChanged("AbsoluteValue");
            }
        }
        #endregion
        #region RelativeValue
        /// <summary>
        /// Returns the relative or NCE value as configured in the source: currently always NCE.
        /// </summary>
        [DefaultValue(UndefinedValue)]
        public double RelativeValue
        {
            get
            {
                return this._relativeValue;
            }
            set
            {
                this._relativeValue = value;
                OnPropertyChanged("RelativeValue");
            }
        }
        #endregion
        #region IsDefined
        /// <summary>
        /// Returns true if the energy has defined value.
        /// </summary>
        public bool IsDefined
        {
            get
            {
                // Because HasBothValues implies HasAbsoluteValue, this is true exactly when a
                // non-Unknown activation has an absolute value; a relative value alone does not
                // make the item defined.
                return (this.HasBothValues || this.HasAbsoluteValue) && this.IonActivation != IonActivation.Unknown;
            }
        }
        #endregion
        #region IsIonActivation
        /// <summary>
        /// Returns true if the energy is a defined (by the proxy) IonActivation type value.
        /// </summary>
        public bool IsIonActivation
        {
            get
            {
                return (this.IonActivation != IonActivation.Unknown);
            }
        }
        #endregion
        #region HasRelativeValue
        /// <summary>
        /// Returns true if the energy has a defined relative value.
        /// </summary>
        public bool HasRelativeValue
        {
            get
            {
                // An Unknown activation counts as having no relative value even when the number
                // itself is set.
                return this.IonActivation != IonActivation.Unknown && this.RelativeValue != UndefinedValue;
            }
        }
        #endregion
        #region HasAbsoluteValue
        /// <summary>
        /// Returns true if the energy has a defined absolute value.
        /// </summary>
        public bool HasAbsoluteValue
        {
            get
            {
                return this.IonActivation != IonActivation.Unknown && this.AbsoluteValue != UndefinedValue;
            }
        }
        #endregion
        #region HasBothValues
        /// <summary>
        /// Returns true if the energy has a defined absolute as well as relative value.
        /// </summary>
        public bool HasBothValues
        {
            get
            {
                return this.HasAbsoluteValue && this.HasRelativeValue;
            }
        }
        #endregion
        #endregion PROPERTIES
        #region Public Overrides
        #region Equals
        public override bool Equals(object obj)
        {
            // Only a boxed IonActivationItem can be equal, so null or any other type gives false.
            // Doubles are compared with ==, so two items holding NaN are not equal.
            if (obj is IonActivationItem)
            {
                IonActivationItem energy = (IonActivationItem)obj;
                return (this.IonActivation == energy.IonActivation &&
                    this.AbsoluteValue == energy.AbsoluteValue &&
                    this.RelativeValue == energy.RelativeValue);
            }
            else
                return false;
        }
        #endregion
        #region GetHashCode
        public override int GetHashCode()
        {
            // Combines the three hashes by XOR, so items that are equal under Equals always get
            // the same hash.
            return this.IonActivation.GetHashCode() ^
                this.AbsoluteValue.GetHashCode() ^
                this.RelativeValue.GetHashCode();
        }
        #endregion
        #endregion
        #region Public events

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        private void OnPropertyChanged(PropertyChangedEventArgs arg)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, arg);
        }
        #endregion
        #region Load/Save to Stream
        internal void SaveToStream100(System.IO.BinaryWriter writer)
        {
            // The layout is an 8-byte absolute value, then an 8-byte relative value, then the
            // activation as a 4-byte int, 20 bytes per item.
            writer.Write(this.AbsoluteValue);
            writer.Write(this.RelativeValue);
            writer.Write((int)this.IonActivation);
        }
        internal void LoadFromStream100(System.IO.BinaryReader reader)
        {
            // Reads in the exact order that SaveToStream100 writes. The int is cast without
            // checking that it names a declared IonActivation member.
            this.AbsoluteValue = reader.ReadDouble();
            this.RelativeValue = reader.ReadDouble();
            this.IonActivation = (IonActivation)reader.ReadInt32();
        }
        #endregion
        #region ToString
        public override string ToString()
        {
            return ToString(true, true, true, true);
        }
        public string ToString(bool withType, bool withUnit, bool relValue, bool absValue)
        {
            // proper values
            relValue = relValue && (this.HasRelativeValue || this.HasBothValues);
            // A value is shown only when it is both requested and defined, so a value equal to
            // UndefinedValue, or any value under an Unknown activation, is left out.
            absValue = absValue && (this.HasAbsoluteValue || this.HasBothValues);
            // The type is printed only together with the units. When withType is true and withUnit
            // is false, the code falls through to the bare-number branch. Example: with a relative
            // value of 35 and no absolute value, ToString() gives the activation name followed by
            // "35 NCE", and withUnit false gives "35".
            if (withType && withUnit)
            {
                if (relValue && absValue)
                    return string.Format("{0} {1} NCE, {2} eV", this.IonActivation.ToString(),
                        this.RelativeValue, this.AbsoluteValue);
                else if (relValue)
                    return string.Format("{0} {1} NCE", this.IonActivation.ToString(),
                        this.RelativeValue);
                else if (absValue)
                    return string.Format("{0} {1} eV", this.IonActivation.ToString(),
                        this.AbsoluteValue);
            }
            else if (withUnit)
            {
                if (relValue && absValue)
                    return string.Format("{0} NCE, {1} eV",
                        this.RelativeValue, this.AbsoluteValue);
                else if (relValue)
                    return string.Format("{0} NCE",
                        this.RelativeValue);
                else if (absValue)
                    return string.Format("{0} eV",
                        this.AbsoluteValue);
            }
            else
            {
                if (relValue && absValue)
                    return string.Format("{0}, {1}",
                        this.RelativeValue, this.AbsoluteValue);
                else if (relValue)
                    return string.Format("{0}",
                        this.RelativeValue);
                else if (absValue)
                    return string.Format("{0}",
                        this.AbsoluteValue);
            }
            // Reached when neither value is shown, for example with an Unknown activation, with
            // both values unset, or with both flags false.
            return "";
        }
        #endregion
        #region CompareTo
        public int CompareTo(IonActivationItem other)
        {
            // Orders items first by the activation's numeric value, then by the relative value,
            // then by the absolute value. An activation cast from an int that is not a declared
            // member is not a key in EnergyTypes, so the lookup throws KeyNotFoundException.
            int result = EnergyTypes[this.IonActivation].CompareTo(
                EnergyTypes[other.IonActivation]);
            if (result != 0)
                return result;

            // UndefinedValue is double.MinValue, so for the same activation an item without a
            // relative value sorts before any item that has one.
            result = this.RelativeValue.CompareTo(other.RelativeValue);
            if (result != 0)
                return result;

            result = this.AbsoluteValue.CompareTo(other.AbsoluteValue);
            return result;
        }
        #endregion
    }
}
