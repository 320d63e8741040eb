// Stand-in for the DevExpress WPF data grid (DevExpress.Xpf.Grid) with DevExpress.Data.UnboundColumnType and
// DevExpress.Utils.DefaultBoolean: a GridControl showing its rows in a WPF DataGrid. Row handles are the rows'
// places in ItemsSource. Cell values come from the row objects by FieldName, or from CustomUnboundColumnData for
// unbound columns, and their text passes through CustomColumnDisplayText. Bool columns that may be edited show a
// check box raising the view's CellValueChanging; a column with ButtonEditSettings shows its command buttons.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }
}

namespace DevExpress.Data
{
    public enum UnboundColumnType
    {
        Bound,
        Integer,
        Decimal,
        DateTime,
        String,
        Boolean,
        Object
    }
}

namespace DevExpress.Xpf.Grid
{
    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);

    public class GridColumnDataEventArgs : EventArgs
    {
        public GridColumnDataEventArgs(GridColumn column, int listSourceRowIndex, bool isGetData)
        {
            Column = column;
            ListSourceRowIndex = listSourceRowIndex;
            IsGetData = isGetData;
        }

        public GridColumn Column { get; private set; }
        public int ListSourceRowIndex { get; private set; }
        public bool IsGetData { get; private set; }
        public object Value { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(GridColumn column, int listSourceIndex, object value, string displayText)
        {
            Column = column;
            ListSourceIndex = listSourceIndex;
            Value = value;
            DisplayText = displayText;
        }

        public GridColumn Column { get; private set; }
        public int ListSourceIndex { get; private set; }
        public object Value { get; private set; }
        public string DisplayText { get; set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public CellValueChangedEventArgs(GridColumn column, object value)
        {
            Column = column;
            Value = value;
        }

        public GridColumn Column { get; private set; }
        public object Value { get; private set; }
    }

    public class GridColumn : FrameworkContentElement
    {
        private object header;
        private bool visible = true;
        private int visibleIndex;
        private double width;

        public GridColumn()
        {
            AllowPrinting = true;
        }

        internal GridControl Owner { get; set; }

        public string FieldName { get; set; }
        public bool ReadOnly { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public DefaultBoolean AllowEditing { get; set; }
        public DefaultBoolean AllowResizing { get; set; }
        /// <summary>
        /// AllowGrouping, AllowSorting and AllowPrinting are only stored and nothing reads them,
        /// because this grid never groups, sorts or prints. The DevExpress grid honours all three.
        /// </summary>
        public DefaultBoolean AllowGrouping { get; set; }
        public DefaultBoolean AllowSorting { get; set; }
        public bool AllowPrinting { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public BaseEditSettings EditSettings { get; set; }

        public object Header
        {
            get { return header; }
            set { header = value; Changed(); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; Changed(); }
        }

        public int VisibleIndex
        {
            get { return visibleIndex; }
            set { visibleIndex = value; Changed(); }
        }

        public double Width
        {
            get { return width; }
            set { width = value; Changed(); }
        }

        internal bool IsEditable
        {
            get { return !ReadOnly && AllowEditing != DefaultBoolean.False; }
        }

        private void Changed()
        {
            Owner?.LayoutChanged();
        }
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn GetColumnByName(string name)
        {
            return this.FirstOrDefault(c => c.Name == name);
        }
    }

    public class GridControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(GridControl), new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// Only editable bool columns can be changed here, through their check boxes. Every other
        /// cell stays read-only whatever AllowEditing says, where the DevExpress grid opens an
        /// in-place editor.
        /// </summary>
        private readonly DataGrid table = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            IsReadOnly = true
        };
        private TableView view;
        private bool layoutPending;

        public GridControl()
        {
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += (s, e) =>
            {
                foreach (var column in Columns)
                {
                    column.Owner = this;
                }
                LayoutChanged();
            };
            Content = table;
        }

        public event GridColumnDataEventHandler CustomUnboundColumnData;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

        public GridColumnCollection Columns { get; private set; }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public TableView View
        {
            get { return view; }
            set
            {
                view = value;
                if (view != null)
                {
                    view.Grid = this;
                }
                LayoutChanged();
            }
        }

        public object SelectedItem
        {
            get { return table.SelectedItem; }
            set { table.SelectedItem = value; }
        }

        /// <summary>
        /// Shows the wait cursor over the grid while set.
        /// </summary>
        public bool ShowLoadingPanel
        {
            get { return Cursor == System.Windows.Input.Cursors.Wait; }
            set { Cursor = value ? System.Windows.Input.Cursors.Wait : null; }
        }

        internal IList Rows
        {
            get
            {
                var source = ItemsSource as IEnumerable;
                if (source == null)
                {
                    return new object[0];
                }
                return source as IList ?? source.Cast<object>().ToList();
            }
        }

        internal IEnumerable<GridColumn> VisibleColumns
        {
            get { return Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex); }
        }

        public object GetRow(int rowHandle)
        {
            var rows = Rows;
            return rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null;
        }

        /// <summary>
        /// Row handles here are always the rows' indexes in ItemsSource, so the handle comes back
        /// unchanged. In the DevExpress grid the two differ once rows are sorted or grouped, and
        /// group rows there have negative handles.
        /// </summary>
        public int GetListIndexByRowHandle(int rowHandle)
        {
            return rowHandle;
        }

        public int[] GetSelectedRowHandles()
        {
            var rows = Rows;
            return table.SelectedItems.Cast<object>().Select(r => rows.IndexOf(r)).Where(i => i >= 0).OrderBy(i => i).ToArray();
        }

        public Task<object> GetRowValueAsync(int rowHandle, string fieldName)
        {
            var row = GetRow(rowHandle);
            var column = Columns.FirstOrDefault(c => c.FieldName == fieldName);
            if (row == null)
            {
                return Task.FromResult<object>(null);
            }
            return Task.FromResult(column != null ? GetCellValue(rowHandle, row, column) : ReadField(row, fieldName));
        }

        public void RefreshData()
        {
            // This refreshes the table's own copy of the rows. Rows added to an ItemsSource that
            // sends no change notices therefore stay hidden until ItemsSource is set again,
            // whereas the DevExpress grid reloads from its data source here.
            table.Items.Refresh();
        }

        /// <summary>
        /// The stand-in never groups rows, so there is no grouping to clear.
        /// </summary>
        public void ClearGrouping()
        {
        }

        internal object GetCellValue(int rowHandle, object row, GridColumn column)
        {
            // Only reads raise this event, always with IsGetData true. Editing an unbound cell
            // never raises it to store a value, as the DevExpress grid does.
            if (column.UnboundType != UnboundColumnType.Bound)
            {
                var args = new GridColumnDataEventArgs(column, rowHandle, true);
                CustomUnboundColumnData?.Invoke(this, args);
                return args.Value;
            }
            return ReadField(row, column.FieldName);
        }

        internal string GetDisplayText(int rowHandle, object row, GridColumn column)
        {
            var value = GetCellValue(rowHandle, row, column);
            var args = new CustomColumnDisplayTextEventArgs(column, rowHandle, value, Convert.ToString(value, CultureInfo.CurrentCulture));
            CustomColumnDisplayText?.Invoke(this, args);
            return args.DisplayText;
        }

        private static object ReadField(object row, string fieldName)
        {
            if (row == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }
            var property = TypeDescriptor.GetProperties(row).Find(fieldName, false);
            return property == null ? null : property.GetValue(row);
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridControl)d;
            if (grid.Columns.Count == 0)
            {
                grid.GenerateColumns();
            }
            var oldSource = e.OldValue as INotifyCollectionChanged;
            if (oldSource != null)
            {
                oldSource.CollectionChanged -= grid.Source_CollectionChanged;
            }
            var newSource = e.NewValue as INotifyCollectionChanged;
            if (newSource != null)
            {
                newSource.CollectionChanged += grid.Source_CollectionChanged;
            }
            grid.ShowRows();
            grid.LayoutChanged();
        }

        /// <summary>
        /// The table shows a copy of the rows, made again after each change: WPF's table refuses the change notices
        /// that cover several rows at once, which the bulk collections send.
        /// </summary>
        private void ShowRows()
        {
            var source = ItemsSource as IEnumerable;
            table.ItemsSource = source == null ? null : source.Cast<object>().ToList();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.Invoke(ShowRows);
        }

        /// <summary>
        /// With no columns given, one column per readable property of the row type (collections left out).
        /// </summary>
        private void GenerateColumns()
        {
            var rowType = RowType();
            if (rowType == null)
            {
                return;
            }
            int index = 0;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(rowType))
            {
                if (property.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
                {
                    continue;
                }
                Columns.Add(new GridColumn { FieldName = property.Name, Header = property.DisplayName, ReadOnly = property.IsReadOnly, VisibleIndex = index++ });
            }
        }

        private Type RowType()
        {
            var source = ItemsSource;
            if (source == null)
            {
                return null;
            }
            var enumerable = source.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null)
            {
                return enumerable.GetGenericArguments()[0];
            }
            var first = ((IEnumerable)source).Cast<object>().FirstOrDefault();
            return first == null ? null : first.GetType();
        }

        internal void LayoutChanged()
        {
            if (layoutPending)
            {
                return;
            }
            layoutPending = true;
            Dispatcher.BeginInvoke(new Action(BuildTableColumns), DispatcherPriority.Background);
        }

        private void BuildTableColumns()
        {
            layoutPending = false;
            table.Columns.Clear();
            var rowType = RowType();
            foreach (var column in VisibleColumns)
            {
                DataGridColumn tableColumn;
                var buttons = column.EditSettings as ButtonEditSettings;
                var property = rowType == null || column.FieldName == null ? null : TypeDescriptor.GetProperties(rowType).Find(column.FieldName, false);
                if (buttons != null)
                {
                    tableColumn = new DataGridTemplateColumn { CellTemplate = ButtonsTemplate(buttons) };
                }
                else if (column.IsEditable && column.UnboundType == UnboundColumnType.Bound && property != null && property.PropertyType == typeof(bool))
                {
                    tableColumn = new DataGridTemplateColumn { CellTemplate = CheckBoxTemplate(column) };
                }
                else if (column.CellTemplate != null)
                {
                    tableColumn = new DataGridTemplateColumn { CellTemplate = column.CellTemplate };
                }
                else
                {
                    tableColumn = new DataGridTextColumn { Binding = new Binding { Converter = new CellTextConverter(this, column) } };
                }
                tableColumn.Header = column.Header;
                tableColumn.CanUserResize = column.AllowResizing != DefaultBoolean.False;
                if (column.Width > 0)
                {
                    tableColumn.Width = column.Width;
                }
                else if (view != null && view.AutoWidth)
                {
                    tableColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }
                table.Columns.Add(tableColumn);
            }
        }

        private DataTemplate CheckBoxTemplate(GridColumn column)
        {
            var box = new FrameworkElementFactory(typeof(CheckBox));
            box.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(column.FieldName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            box.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                var checkBox = (CheckBox)s;
                table.SelectedItem = checkBox.DataContext;
                view?.OnCellValueChanging(new CellValueChangedEventArgs(column, checkBox.IsChecked.GetValueOrDefault(false)));
            }));
            return new DataTemplate { VisualTree = box };
        }

        private static DataTemplate ButtonsTemplate(ButtonEditSettings settings)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (var info in settings.Buttons)
            {
                var button = new FrameworkElementFactory(typeof(Button));
                button.SetValue(ContentControl.ContentProperty, info.Content ?? "X");
                button.SetValue(ButtonBase.CommandProperty, info.Command);
                button.SetBinding(ButtonBase.CommandParameterProperty, new Binding());
                panel.AppendChild(button);
            }
            return new DataTemplate { VisualTree = panel };
        }

        private class CellTextConverter : IValueConverter
        {
            private readonly GridControl grid;
            private readonly GridColumn column;

            public CellTextConverter(GridControl grid, GridColumn column)
            {
                this.grid = grid;
                this.column = column;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return grid.GetDisplayText(grid.Rows.IndexOf(value), value, column);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
