/*
 * Lazily builds and caches one description per CompoundClass value except Uknown, then serves
 * lookups by enum value or by its integer. The Classes getter fills the cache under a lock and
 * returns a fresh copy on each call, and both lookups search that copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenriNor.Helper
{
    public static class CompoundClassesList
    {
        static List<CompoundClassDescription> _classes;
        static Object _lock = new object();
        public static List<CompoundClassDescription> Classes
        {
            get
            {
                lock (_lock)
                {
                    if (_classes == null)
                    {
                        // ToList runs the iterator once, inside the lock, so two threads reading
                        // Classes for the first time cannot both build the cache.
                        _classes = CreateClasses().ToList();
                    }
                }
                // Copy per call: callers may add or remove items without touching the cache,
                // though the description objects themselves are shared.
                return _classes.ToList();
            }
        }

        public static CompoundClassDescription GetDescription(CompoundClass compoundClass)
        {
            // Single throws when nothing matches, so asking for Uknown, which is never added,
            // throws.
            return Classes.Single(description => description.CompoundClass == compoundClass);
        }

        public static CompoundClassDescription GetDescription(int compoundClass)
        {
            return Classes.Single(description => (int)description.CompoundClass == compoundClass);
        }
        private static IEnumerable<CompoundClassDescription> CreateClasses()
        {

            foreach(CompoundClass compoundClass in Enum.GetValues(typeof(CompoundClass)))
            {
                if(compoundClass == CompoundClass.Uknown)
                    continue;
                // The enum value doubles as the Id, narrowed to short.
                yield return new CompoundClassDescription((short)compoundClass, compoundClass, compoundClass.GetDescription(), compoundClass.GetOrder());
            }
            
        }
    }

    public class CompoundClassDescription
    {
        public CompoundClassDescription()
        {}

        public CompoundClassDescription(short id, CompoundClass compoundClass, string description, int order)
        {
            Id = id;
            CompoundClass = compoundClass;
            Description = description;
            Order = order;
        }

        public short Id { get; private set; }
        public CompoundClass CompoundClass { get; private set; }
        public string Description { get; private set; }
        public int Order { get; private set; }
    }
}
