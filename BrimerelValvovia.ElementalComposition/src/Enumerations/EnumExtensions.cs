/*
 * Maps enum members to and from the text of their Description attributes by reflection, falling
 * back to the member name when a field has no such attribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace BrimerelValvovia.ElementalComposition.Enumerations
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            var fieldInfo = value.GetType().GetField(value.ToString());

            // An undefined value such as (LabelOptions)3 prints as "3", finds no field and is
            // returned as that text.
            if (fieldInfo == null)
                return value.ToString();

            var attribute = Attribute.GetCustomAttribute(fieldInfo,
                typeof(DescriptionAttribute)) as DescriptionAttribute;

            if (attribute != null)
            {
                return attribute.Description;
            }
            return value.ToString();
        }

        public static T GetValueFromDescription<T>(this string description)
        {
            var type = typeof(T);
            if (!type.IsEnum) throw new InvalidOperationException();
            // A field with a description matches only on that text, exactly and case-sensitively;
            // its name is tried only when it has no description.
            foreach (var field in type.GetFields())
            {
                var attribute = Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attribute != null)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            // With no match the result is the zero value, which is a member only if the enum
            // defines one.
            return default(T);
        }
    }
}
