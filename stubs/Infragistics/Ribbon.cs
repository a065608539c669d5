// Stand-in for the Infragistics ribbon (Infragistics.Windows.Ribbon): a tab control whose tabs hold
// groups of standard buttons, boxes and labels.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace Infragistics.Windows.Ribbon
{
    [ContentProperty("Tabs")]
    public class XamRibbon : TabControl
    {
        public XamRibbon()
        {
            ContextualTabGroups.CollectionChanged += (sender, e) =>
            {
                foreach (ContextualTabGroup group in e.NewItems ?? new ContextualTabGroup[0])
                {
                    AddLogicalChild(group);
                    AddTabs(group, group.Tabs);
                    group.Tabs.CollectionChanged += (s, args) => AddTabs(group, args.NewItems ?? new RibbonTabItem[0]);
                }
            };
        }

        public ItemCollection Tabs => Items;

        public ObservableCollection<ContextualTabGroup> ContextualTabGroups { get; } = new ObservableCollection<ContextualTabGroup>();

        /// <summary>
        /// A contextual group's tabs show while the group is visible and take the group's data context.
        /// </summary>
        private void AddTabs(ContextualTabGroup group, System.Collections.IList tabs)
        {
            foreach (RibbonTabItem tab in tabs)
            {
                tab.SetBinding(VisibilityProperty, new Binding("Visibility") { Source = group });
                tab.SetBinding(DataContextProperty, new Binding("DataContext") { Source = group });
                Items.Add(tab);
            }
        }
    }

    public class ContextualTabGroup : FrameworkElement
    {
        public string Caption { get; set; }

        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();
    }

    [ContentProperty("RibbonGroups")]
    public class RibbonTabItem : TabItem
    {
        public RibbonTabItem()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            Content = panel;
            RibbonGroups = panel.Children;
        }

        public UIElementCollection RibbonGroups { get; }
    }

    public class RibbonGroup : ItemsControl
    {
        public string Caption { get; set; }
    }

    public class ButtonTool : Button
    {
        public string Caption { get { return Content as string; } set { Content = value; } }
    }

    public class ToggleButtonTool : ToggleButton
    {
        public string Caption { get { return Content as string; } set { Content = value; } }
    }

    public class RadioButtonTool : RadioButton
    {
        public string Caption { get { return Content as string; } set { Content = value; } }
    }

    public class LabelTool : Label
    {
        public string Caption { get { return Content as string; } set { Content = value; } }
    }

    public class ComboEditorTool : ComboBox
    {
        public string Caption { get; set; }
    }

    public class MaskedEditorTool : TextBox
    {
        public string Caption { get; set; }
    }
}
