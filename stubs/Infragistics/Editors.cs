// Stand-in for the Infragistics editors (Infragistics.Windows.Editors, Infragistics.Controls.Editors):
// value editors, and a multi-select combo editor, on the standard WPF controls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Infragistics.Windows.Editors
{
    public abstract class ValueEditor : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ValueEditor)d).OnValueChanged(e.OldValue, e.NewValue)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ValueEditor));

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// True while a change made by the user through the editor is reported.
        /// </summary>
        public bool HasValueChanged { get; protected set; }

        protected virtual void OnValueChanged(object oldValue, object newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }
    }

    public class XamCheckEditor : ValueEditor
    {
        private readonly CheckBox checkBox = new CheckBox();

        public XamCheckEditor()
        {
            Content = checkBox;
            checkBox.Click += (sender, e) =>
            {
                HasValueChanged = true;
                SetCurrentValue(ValueProperty, checkBox.IsChecked);
                HasValueChanged = false;
            };
        }

        public bool? IsChecked
        {
            get { return Value as bool?; }
            set { Value = value; }
        }

        protected override void OnValueChanged(object oldValue, object newValue)
        {
            checkBox.IsChecked = newValue as bool?;
            base.OnValueChanged(oldValue, newValue);
        }
    }

    public class XamNumericEditor : ValueEditor
    {
        public XamNumericEditor()
        {
            var textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = this, Mode = BindingMode.TwoWay });
            Content = textBox;
        }
    }
}

namespace Infragistics.Controls.Editors
{
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A drop-down list with several items selectable at once. It is no Selector, so its
    /// SelectionChanged event has this suite's own signature.
    /// </summary>
    public class XamComboEditor : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(XamComboEditor),
            new PropertyMetadata(null, (d, e) => ((XamComboEditor)d).list.ItemsSource = (IEnumerable)e.NewValue));

        // The first selected item; setting it selects that item alone unless it is selected already.
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
            {
                var editor = (XamComboEditor)d;
                if (!editor.SelectedItems.Contains(e.NewValue)) editor.list.SelectedItem = e.NewValue;
            }));

        private readonly ListBox list = new ListBox { SelectionMode = SelectionMode.Multiple };

        public XamComboEditor()
        {
            var toggle = new ToggleButton();
            var popup = new Popup { Name = "Popup", StaysOpen = false, PlacementTarget = toggle, Child = new Grid { Children = { new Border { Child = list } } } };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggle, Mode = BindingMode.TwoWay });
            Content = new Grid { Children = { toggle, popup } };
            list.SelectionChanged += (sender, e) =>
            {
                // Kept from bubbling to an enclosing Selector such as a tab control.
                e.Handled = true;
                foreach (var item in e.RemovedItems)
                {
                    SelectedItems.Remove(item);
                }
                foreach (var item in e.AddedItems)
                {
                    SelectedItems.Add(item);
                }
                toggle.Content = string.Join(", ", SelectedItems);
                SelectedItem = SelectedItems.Count > 0 ? SelectedItems[0] : null;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            };
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
    }
}

namespace Infragistics.Controls
{
    public class XamBusyIndicator : ContentControl
    {
    }
}
