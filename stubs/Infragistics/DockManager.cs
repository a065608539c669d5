// Stand-in for the Infragistics dock manager (Infragistics.Windows.DockManager): panes laid out in
// standard WPF panels; a pane closes on ApplicationCommands.Close.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infragistics.Windows.DockManager.Events;

namespace Infragistics.Windows.DockManager
{
    public class XamDockManager : DockPanel
    {
        public UIElementCollection Panes => Children;
    }

    public class SplitPane : UniformGrid
    {
        public SplitPane()
        {
            Columns = 1;
        }
    }

    public class ContentPane : HeaderedContentControl
    {
        public ContentPane()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, e) =>
            {
                Visibility = Visibility.Collapsed;
                Closed?.Invoke(this, new PaneClosedEventArgs());
            }));
        }

        public event EventHandler<PaneClosedEventArgs> Closed;
    }
}

namespace Infragistics.Windows.DockManager.Events
{
    public class PaneClosedEventArgs : RoutedEventArgs
    {
    }
}
