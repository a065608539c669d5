using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BrimerelValvovia.UXLibrary.Interactivity
{
    /// <summary>
    /// Keeps the elements of the associated object in step with ItemsSource: one element per item,
    /// made from ItemTemplate, or the item itself when it is an element.
    /// </summary>
    public abstract class ItemsBehavior<T> : Behavior<T> where T : DependencyObject
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsBehavior<T>), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsBehavior<T>));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        protected abstract IEnumerable<FrameworkElement> GetElements();

        protected abstract void InsertElement(int index, FrameworkElement element);

        protected abstract void RemoveElement(FrameworkElement element);

        protected abstract void ClearItems();

        protected override void OnAttached()
        {
            base.OnAttached();
            Reset();
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (ItemsBehavior<T>)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= behavior.OnCollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += behavior.OnCollectionChanged;
            }
            behavior.Reset();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (AssociatedObject == null)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        InsertElement(e.NewStartingIndex < 0 ? -1 : e.NewStartingIndex + i, CreateElement(e.NewItems[i]));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        var element = GetElements().FirstOrDefault(el => Equals(el, item) || Equals(el.DataContext, item));
                        if (element != null)
                        {
                            RemoveElement(element);
                        }
                    }
                    break;
                default:
                    Reset();
                    break;
            }
        }

        private void Reset()
        {
            if (AssociatedObject == null)
            {
                return;
            }
            ClearItems();
            int index = 0;
            foreach (var item in ItemsSource ?? new object[0])
            {
                InsertElement(index++, CreateElement(item));
            }
        }

        private FrameworkElement CreateElement(object item)
        {
            var element = ItemTemplate?.LoadContent() as FrameworkElement ?? item as FrameworkElement ?? new ContentPresenter { Content = item };
            if (element != item)
            {
                element.DataContext = item;
            }
            return element;
        }
    }
}
