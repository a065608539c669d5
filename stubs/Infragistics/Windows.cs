// Stand-in for Infragistics.Windows (visual tree utilities) and Infragistics.Windows.Controls
// (tab control), on the standard WPF controls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Windows
{
    public static class Utilities
    {
        public static DependencyObject GetDescendantFromName(DependencyObject parent, string name)
        {
            return FindDescendant(parent, d => (d as FrameworkElement)?.Name == name);
        }

        public static DependencyObject GetDescendantFromType(DependencyObject parent, Type type, bool allowSubclasses)
        {
            return FindDescendant(parent, d => allowSubclasses ? type.IsInstanceOfType(d) : d.GetType() == type);
        }

        private static DependencyObject FindDescendant(DependencyObject parent, Func<DependencyObject, bool> match)
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = match(child) ? child : FindDescendant(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

namespace Infragistics.Windows.Controls
{
    public class XamTabControl : TabControl
    {
    }

    public class TabItemEx : TabItem
    {
    }
}
