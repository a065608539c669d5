/*
 * Compares IonActivationItem values by activation, relative value and absolute value, matching the
 * struct's own Equals and GetHashCode, so hashed collections can use it without boxing each item.
 */
using System.Collections.Generic;

namespace RenriNor.Helper
{
    public class IonActivationItemComparer: EqualityComparer<IonActivationItem>
    {
        public IonActivationItemComparer()
        {
        }
        #region IEqualityComparer<IonActivationItem> Members

        public override bool Equals(IonActivationItem x, IonActivationItem y)
        {
            return x.IonActivation == y.IonActivation &&
                x.RelativeValue == y.RelativeValue &&
                x.AbsoluteValue == y.AbsoluteValue;
        }

        public override int GetHashCode(IonActivationItem obj)
        {
            // The XOR gives the same hash when the relative and absolute values are swapped.
            return obj.IonActivation.GetHashCode() ^
                obj.RelativeValue.GetHashCode() ^
                obj.AbsoluteValue.GetHashCode();
        }

        #endregion
    }
}
