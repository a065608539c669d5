/*
 * Extends a property-change notification with the changed object itself, so one collection-level
 * handler can tell which item changed.
 */
using System.ComponentModel;

namespace RenriNor.Helper
{
    public class CollectionItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public CollectionItemPropertyChangedEventArgs(object changedItem, string propertyName)
            : base(propertyName)
        {
            Item = changedItem;
        }

        public object Item { get; private set; }
    }
}
