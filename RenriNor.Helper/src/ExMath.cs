using System;
using System.Collections.Generic;
using System.Globalization;

namespace RenriNor.Helper
{
    /// <summary>
    /// Collection of extensions for mathematical operations and conversions.
    /// </summary>
    public static class ExMath
    {
        /// <summary>
        /// Value of Pi.
        /// </summary>
        public const double Pi = 3.141592653589793;

        /// <summary>
        /// Minimum value of single precision float.
        /// </summary>
        public const double MinSingle = 1.5e-45;

        /// <summary>
        /// Maximum value of single precision float.
        /// </summary>
        public const double MaxSingle = 3.4e38;

        /// <summary>
        /// Minimum value of double precision float.
        /// </summary>
        public const double MinDouble = 5.0e-324;

        /// <summary>
        /// Maximum of Double Precision float.
        /// </summary>
        public const double MaxDouble = 1.7e308;

        /// <summary>
        /// Runs a binary search an array for a specific value. The comparison is provided
        /// by an external lambda functions and can therfore be flexible. However, the
        /// array must be sorted according to the comparer.
        /// </summary>
        /// <typeparam name="T">Generic class or interface for the array.</typeparam>
        /// <typeparam name="X">Generic type for the value that is seached for.</typeparam>
        /// <param name="array">An array of type T to be searched.</param>
        /// <param name="value">Generic type X value for the search. Will be passed as
        /// second parameter to the external comparer function.</param>
        /// <param name="comparer">Lamba function F, of type f(X1, X2) -> int that returns
        /// less than zero if X1 is smaller than X2, larger than zero if X1 is larger
        /// than X2 and zero if X1 and X2 are equal. X1 is of type T, X2 of type X.</param>
        /// <returns>Returns the index of the element if a match was found. Otherwise
        /// returns the complement of the nearest index +1, such that e.g.
        /// ~5 can be returned which indexes into the element at position 4 with the
        /// last element <= value.</returns>
        public static int BinarySearch<T, X>(IReadOnlyList<T> array, X value, Func<T, X, int> comparer)
        {
            return BinarySearch(array, 0, array.Count, value, comparer);
        }

        /// <summary>
        /// Runs a binary search an array for a specific value. The comparison is provided
        /// by an external lambda functions and can therfore be flexible. However, the
        /// array must be sorted according to the comparer.
        /// </summary>
        /// <typeparam name="T">Generic class or interface for the array.</typeparam>
        /// <typeparam name="X">Generic type for the value that is seached for.</typeparam>
        /// <param name="array">An array of type T to be searched.</param>
        /// <param name="value">Generic type X value for the search. Will be passed as
        /// second parameter to the external comparer function.</param>
        /// <param name="index">Secifies the start of the search.</param>
        /// <param name="length">Specifies the length that will be searched.</param>
        /// <param name="comparer">Lamba function F, of type f(X1, X2) -> int that returns
        /// less than zero if X1 is smaller than X2, larger than zero if X1 is larger
        /// than X2 and zero if X1 and X2 are equal. X1 is of type T, X2 of type X.</param>
        /// <returns>Returns the index of the element if a match was found. Otherwise
        /// returns the complement of the nearest index +1, such that e.g.
        /// ~5 can be returned which indexes into the element at position 4 with the
        /// last element <= value.</returns>
        public static int BinarySearch<T, X>(IReadOnlyList<T> array, int index, int length, X value, Func<T, X, int> comparer)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            int lowerBound = 0;
            if (index < lowerBound || length < 0)
            {
                throw new ArgumentOutOfRangeException((index < 0) ? "index" : "length", "Need non negative number");
            }
            // The window [index, index + length) must fit inside the list; index 2 with length 5
            // on a list of 6 is rejected.
            if (array.Count - (index - lowerBound) < length)
            {
                throw new ArgumentException("Invalid offset length");
            }

            int low = index;
            // A zero length makes high smaller than low, so the loop is skipped and ~index is
            // returned.
            int high = index + length - 1;

            while (low <= high)
            {
                // Midpoint is low plus half the span rather than (low + high) / 2, so the sum
                // cannot overflow int for large indices.
                int mid = GetMedian(low, high);
                // The list element is always the first argument and the searched value the second,
                // so the comparer's sign must describe element relative to value.
                int cmp = comparer(array[mid], value);
                if (cmp == 0)
                {
                    return mid;
                }
                if (cmp < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            // On a miss, low is the first position whose element compares greater than value, so
            // ~low is negative and ~result gives the insertion point. Example: elements 1,3,5
            // searched for 4 end with low = 2 and return -3.
            return ~low;
        }

        private static int GetMedian(int low, int hi)
        {
            return low + (hi - low) / 2;
        }

        /// <summary>
        /// Returns true if the values are identical by comparing them with a tolerance.
        /// </summary>
        /// <param name="x">First floating point value to compare.</param>
        /// <param name="y">Second floating point value to compare.</param>
        /// <param name="eps">Maximum distance between the values necessary to return true.</param>
        /// <returns>Returns true if both values are within eps.</returns>
        public static bool AreIdentical(double x, double y, double eps)
        {
            // A zero tolerance falls back to exact equality; a negative eps makes both distance
            // checks fail, so the result is always false.
            if (eps == 0.0)
            {
                return x == y;
            }

            if (x > y)
            {
                // Subtracting the smaller value from the larger keeps the distance non-negative
                // without calling Math.Abs.
                return (x - y <= eps) ? true : false;
            }
            return (y - x <= eps) ? true : false;
        }

        public static bool AreIdentical(double a, double b)
        {
            if (a == b)
            {
                return true;
            }
            else
            {
                // Relative test scaled by a: the values count as equal when they differ by less
                // than about 1e-15 of a. With a = 0 and b nonzero this is never true, and the
                // check is not symmetric in a and b.
                return Math.Abs(a - b) < Math.Abs(a) / 1E15;
            }
        }

        public static bool SameValue(double x, double y, double eps = 0.0)
        {
            return ExMath.AreIdentical(x, y, eps);
        }


        /// <summary>
        /// Returns the square of a given floating point value.
        /// </summary>
        /// <param name="x">Any finite real number.</param>
        /// <returns>Returns x^2.</returns>
        public static double Sqr(double x)
        {
            return x * x;
        }

        /// <summary>
        /// Returns x^exp.
        /// </summary>
        /// <param name="x">Base value.</param>
        /// <param name="exp">Exponent.</param>
        /// <returns>Returns x^exp.</returns>
        public static double IntPower(double x, int exp)
        {
            // Zero is handled first so the negative-exponent branches never divide by zero; 0^0
            // gives 1 and 0 to any other power, including negative ones, gives 0.
            if (x == 0.0)
            {
                return (exp == 0) ? 1.0 : 0.0;
            }

            // Small exponents are expanded into explicit products to skip the loop.
            switch (exp)
            {
                case 0:
                    return 1.0;
                case 1:
                    return x;
                case 2:
                    return x * x;
                case 3:
                    return x * x * x;
                case 4:
                    return x * x * x * x;
                case -1:
                    return 1.0 / x;
                case -2:
                    return 1.0 / (x * x);
                case -3:
                    return 1.0 / (x * x * x);
                case -4:
                    return 1.0 / (x * x * x * x);
                default:
                    // A negative exponent is turned into a positive one on the reciprocal, so 2^-5
                    // is computed as 0.5 multiplied five times.
                    if (exp < 0)
                    {
                        exp = -exp;
                        x = 1.0 / x;
                    }
                    double result = x;
                    // Repeated multiplication takes exp - 1 steps, so the cost grows linearly with
                    // the exponent.
                    for (int i = 1; i < exp; ++i)
                    {
                        result *= x;
                    }
                    return result;
            }
        }


        /// <summary>
        /// Returns true if a value is zero within a specific tolerance interval.
        /// </summary>
        /// <param name="x">Value to test if zero.</param>
        /// <param name="eps">Tolerance interval, value can be +/- eps away from zero and will still return true.</param>
        /// <remarks>If eps is zero, returns (x==0.0).</remarks>
        /// <returns>True if the value is zero within the tolerance interval. False otherwise.</returns>
        public static bool IsZero(double x, double eps = 0.0)
        {
            return ExMath.AreIdentical(x, 0.0, eps);
        }

        /// <summary>
        /// Converts a string to double. This function is better than the default
        /// converters in .net because it is invariant and it will try to fix a decimal point
        /// (if the delimeter is wrong, it will be corrected based on the current
        /// culture) if the conversion is not possible with the initial string.
        /// </summary>
        /// <param name="s">String to convert to double.</param>
        /// <returns>Returns a floating point double given the string s.</returns>
        public static double MyStrToFloat(string s)
        {
            double result;
            NumberStyles styles = NumberStyles.AllowDecimalPoint | NumberStyles.Float;
            // The first attempt allows a decimal point under the invariant culture; the following
            // attempts allow a decimal point under the current culture and then under en-US, so
            // both "1,5" and "1.5" can succeed depending on the local format.
            if (!double.TryParse(s, styles, CultureInfo.InvariantCulture, out result))
            {
                if (!double.TryParse(s, styles, CultureInfo.CurrentCulture, out result))
                {
                    // The en-US culture is created on every call that reaches this fallback.
                    if (!double.TryParse(s, styles, CultureInfo.CreateSpecificCulture("en-us"), out result))
                    {
                        // The failing text is included in the message so the caller can see which
                        // input was rejected.
                        throw new FormatException("Can not convert \"" + s + "\" to float point number.");
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// This function can be used to replace the TryStrToFloat function
        /// which may be not present in older versions of the delphi.
        /// </summary>
        /// <param name="s">Floating point value to be converted.</param>
        /// <param name="defValue">Default value, returned on invalid input or error.</param>
        /// <returns>Returns a floating point value. If an error occurs or
        /// if the input is invalid, will return defValue.</returns>
        public static double MyStrToFloatDef(string s, double defValue)
        {
            try
            {
                double result;
                NumberStyles styles = NumberStyles.AllowDecimalPoint | NumberStyles.Float;
                // Same three-step parse order as MyStrToFloat, but every failure ends in defValue
                // instead of an exception.
                if (!double.TryParse(s, styles, CultureInfo.InvariantCulture, out result))
                {
                    if (!double.TryParse(s, styles, CultureInfo.CurrentCulture, out result))
                    {
                        if (!double.TryParse(s, styles, CultureInfo.CreateSpecificCulture("en-us"), out result))
                        {
                            result = defValue;
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                return defValue;
            }
        }

        //Will round to nearest 5
        public static int RoundToNearestTen(this double i)
        {
            // The cast to int happens before multiplying by five, so the quotient must fit in int.
            return (int)Math.Round(i / 5.0) * 5;
        }
    }
}
