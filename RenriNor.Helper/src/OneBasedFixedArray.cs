/*
 * A fixed-size array indexed from 1 to Length, mapping index i onto slot i-1 of a private
 * zero-based array.
 */
using System;
using System.Runtime.CompilerServices;
using RenriNor.Interfaces;

namespace RenriNor.Helper
{
    public class OneBasedFixedArray<T>
    {
        private readonly T[] data;

        public OneBasedFixedArray(int len)
        {
            data = new T[len];
        }

        public T this[int i]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return data[i - 1]; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { data[i - 1] = value; }
        }

        public int Length { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return data.Length; } }

        public OneBasedFixedArray<T> DeepClone()
        {
            var result = new OneBasedFixedArray<T>(Length);
            for (int i = 0; i < Length; i += 1)
            {
                var orig = data[i];
                // IDeepCloneable is tested first, so a cloneable value type is cloned rather than
                // copied; a null reference element passes neither test and throws.
                if (orig is IDeepCloneable)
                {
                    result.data[i] = (T)((IDeepCloneable)orig).DeepClone();
                }
                else if (orig is ValueType)
                {
                    result.data[i] = orig;
                }
                else
                {
                    throw new NotSupportedException("Object is not cloneable!");
                }
            }
            return result;
        }

        public void Clear()
        {
            for (int i = 0; i < Length; i += 1)
            {
                // Resets each slot to default(T) while keeping Length unchanged.
                data[i] = default(T);
            }
        }
    }
}
