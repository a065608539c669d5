using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace RenriNor.Helper
{
    /// <summary>
    /// Generates IDs for objects.
    /// </summary>
    public class ObjectIDGenerator
    {
        /// <summary>
        /// Keys use the objects' own Equals and GetHashCode, so equal objects share one ID. Each
        /// object stays referenced for the generator's lifetime.
        /// </summary>
        private Dictionary<object, int> cache;
        private int lastValue;
        private object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the ObjectIDGenerator class.
        /// </summary>
        public ObjectIDGenerator()
        {
            cache = new Dictionary<object, int>();
            lastValue = 0;
        }

        /// <summary>
        /// Determines the ID for an object.
        /// </summary>
        /// <returns>
        /// The ID for obj.
        /// </returns>
        /// <param name='obj'>
        /// The object to determine an ID for.
        /// </param>
        public int GetId(object obj) { bool _; return GetId(obj, out _); }

        /// <summary>
        /// Determines the ID for an object, and whether the ID is newly generated.
        /// </summary>
        /// <returns>
        /// The ID for obj.
        /// </returns>
        /// <param name='obj'>The object to determine an ID for.</param>
        /// <param name='firstTime'>
        /// A Boolean indicating whether the ID is newly generated.
        /// </param>
        public int GetId(object obj, out bool firstTime)
        {
            // The lock makes the lookup, the increment and the store one step, so concurrent
            // callers never get the same fresh ID for different objects.
            lock (_lock)
            {
                if (cache.ContainsKey(obj))
                {
                    firstTime = false;
                    return cache[obj];
                }
                
                firstTime = true;
                // Pre-increment means IDs start at 1, and 0 is never returned.
                if (lastValue == Int32.MaxValue) lastValue = 0;                
                int current = ++lastValue;
                cache[obj] = current;
                return current;
            }
        }
    }
}
