// Stand-in for the Infragistics data grid (Infragistics.Windows.DataPresenter) on the standard
// DataGrid: a record is a data item; its children are the items of its collection properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;

namespace Infragistics.Windows.DataPresenter
{
    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand ToggleRecordIsExpanded = new RoutedCommand("ToggleRecordIsExpanded", typeof(DataPresenterCommands));
    }

    public class XamDataGrid : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(IEnumerable), typeof(XamDataGrid),
            new PropertyMetadata(null, (d, e) => ((XamDataGrid)d).ItemsSource = (IEnumerable)e.NewValue));

        public XamDataGrid()
        {
            CommandBindings.Add(new CommandBinding(DataPresenterCommands.ToggleRecordIsExpanded, (sender, e) =>
            {
                var row = RowOf(e.Parameter as Record);
                if (row != null)
                {
                    row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                }
            }));
        }

        public event EventHandler<InitializeRecordEventArgs> InitializeRecord;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Items shown when no DataSource is set.
        /// </summary>
        public IList DataItems => Items;

        public object ActiveDataItem
        {
            get { return SelectedItem; }
            set { SelectedItem = value; }
        }

        private static readonly DependencyPropertyKey ActiveRecordPropertyKey = DependencyProperty.RegisterReadOnly(
            "ActiveRecord", typeof(Record), typeof(XamDataGrid), new PropertyMetadata(null));

        /// <summary>
        /// The record of the selected item; bindings follow the selection.
        /// </summary>
        public Record ActiveRecord => (Record)GetValue(ActiveRecordPropertyKey.DependencyProperty);

        public RecordCollection Records => new RecordCollection(this);

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SetValue(ActiveRecordPropertyKey, SelectedItem == null ? null : new DataRecord(SelectedItem, null));
        }

        public void BringRecordIntoView(Record record)
        {
            while (record.ParentRecord != null)
            {
                record = record.ParentRecord;
            }
            ScrollIntoView(((DataRecord)record).DataItem);
        }

        public bool ExecuteCommand(RoutedCommand command, object parameter)
        {
            if (!command.CanExecute(parameter, this))
            {
                return false;
            }
            command.Execute(parameter, this);
            return true;
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            base.OnLoadingRow(e);
            InitializeRecord?.Invoke(this, new InitializeRecordEventArgs(new DataRecord(e.Row.Item, null) { Row = e.Row }));
        }

        private DataGridRow RowOf(Record record)
        {
            while (record?.ParentRecord != null)
            {
                record = record.ParentRecord;
            }
            var dataRecord = record as DataRecord;
            return dataRecord?.Row ?? (dataRecord == null ? null : ItemContainerGenerator.ContainerFromItem(dataRecord.DataItem) as DataGridRow);
        }
    }

    public class RecordCollection
    {
        private readonly XamDataGrid grid;

        internal RecordCollection(XamDataGrid grid)
        {
            this.grid = grid;
        }

        public int Count => grid.Items.Count;

        public Record this[int index] => new DataRecord(grid.Items[index], null);
    }

    public abstract class Record
    {
        internal Record(Record parentRecord)
        {
            ParentRecord = parentRecord;
        }

        public Record ParentRecord { get; }

        public bool HasChildren => ViewableChildRecords.Any();

        public abstract IEnumerable<Record> ViewableChildRecords { get; }
    }

    public class DataRecord : Record
    {
        internal DataRecord(object dataItem, Record parentRecord) : base(parentRecord)
        {
            DataItem = dataItem;
        }

        public object DataItem { get; }

        internal DataGridRow Row { get; set; }

        public override IEnumerable<Record> ViewableChildRecords =>
            DataItem == null
                ? Enumerable.Empty<Record>()
                : DataItem.GetType().GetProperties()
                    .Where(p => p.GetIndexParameters().Length == 0 && typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string))
                    .SelectMany(p => (p.GetValue(DataItem) as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                    .Select(child => new DataRecord(child, this));
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    public class InitializeRecordEventArgs : EventArgs
    {
        public InitializeRecordEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; }
    }
}
