/*
 * Creates objects from stored type names and round-trips IStreamable objects through binary
 * streams. SaveStreamable writes the assembly-qualified type name and then the object's own data.
 * LoadStreamable reads that name back, builds the type through its parameterless constructor and
 * lets it read the rest, so saving and loading must follow the same order on a stream.
 */
using System;
using System.IO;
using System.Linq;
using RenriNor.Interfaces;

namespace RenriNor.Helper
{
    public static class Creation
    {
        public static string GetTypeName(object o)
        {
            return GetTypeName(o.GetType());
        }

        public static string GetTypeName(Type type)
        {
            return type.AssemblyQualifiedName;
        }

        public static object Create(string typeName)
        {
            // Type.GetType returns null for a name it cannot resolve, so Create returns null
            // instead of throwing.
            var type = Type.GetType(typeName);
            if (type != null)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        public static void SaveStreamable(IStreamable streamable, BinaryWriter writer)
        {
            Helpers.StringToStream16(GetTypeName(streamable), writer);
            streamable.SaveToStream(writer);
        }

        public static bool IsStreamable(string typeName)
        {
            var type = Type.GetType(typeName);
            if(type != null)
            {
                // GetInterfaces also lists interfaces inherited from base types.
                return type.GetInterfaces().Contains(typeof(IStreamable));
            }
            return false;
        }

        public static IStreamable LoadStreamable(BinaryReader reader)
        {
            var typeName = Helpers.StringFromStream16(reader);
            return LoadStreamable(reader, typeName);
        }

        public static IStreamable LoadStreamable(BinaryReader reader, string typeName)
        {
            var type = Type.GetType(typeName);
            // The type is checked before construction, so stream data never causes a
            // non-IStreamable type to be instantiated.
            if (type == null || !typeof(IStreamable).IsAssignableFrom(type))
                throw new TypeLoadException("Stored class is not IStreambale type.");
            var streamable = Activator.CreateInstance(type) as IStreamable;
            if (streamable == null)
                throw new TypeLoadException("Stored class is not IStreambale type.");
            streamable.LoadFromStream(reader);
            return streamable;
        }
    }
}
