/*
 * Adapts ItemsBehavior to a Panel by mapping each element operation directly onto the panel's
 * Children collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrimerelValvovia.UXLibrary.Interactivity
{
    public class PanelItemsBehavior : ItemsBehavior<Panel>
    {
        protected override IEnumerable<FrameworkElement> GetElements()
        {
            // OfType skips any child that is not a FrameworkElement.
            return AssociatedObject.Children.OfType<FrameworkElement>();
        }

        protected override void InsertElement(int index, FrameworkElement element)
        {
            // A negative index, or one at or beyond Count, appends instead. For example, with 3
            // children an index of 5 adds at the end.
            if (index >= 0 && index < AssociatedObject.Children.Count)
            {
                AssociatedObject.Children.Insert(index, element);
            }
            else
            {
                AssociatedObject.Children.Add(element);
            }
        }

        protected override void RemoveElement(FrameworkElement element)
        {
            AssociatedObject.Children.Remove(element);
        }

        protected override void ClearItems()
        {
            AssociatedObject.Children.Clear();
        }
    }
}
