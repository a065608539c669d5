using System;

namespace RenriNor.Helper
{
    /// <summary>
    /// Display order of an enum member, read by Helpers.GetOrder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumOrder : Attribute
    {
        public EnumOrder(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}
