// Stand-in for the DevExpress WPF grid's TableView (DevExpress.Xpf.Grid) and the export options of
// DevExpress.XtraPrinting: the view writes its grid's visible, printable columns and all rows to CSV, or to XLSX
// through EPPlus, as display text (TextExportMode.Text) or as values.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.XtraPrinting;
using OfficeOpenXml;

namespace DevExpress.XtraPrinting
{
    public enum TextExportMode
    {
        Value,
        Text
    }

    public class CsvExportOptions
    {
        public CsvExportOptions()
        {
            Separator = ",";
        }

        public string Separator { get; set; }
        public TextExportMode TextExportMode { get; set; }
    }

    public class XlsxExportOptions
    {
        public XlsxExportOptions(TextExportMode textExportMode, bool showGridLines)
        {
            TextExportMode = textExportMode;
            ShowGridLines = showGridLines;
        }

        public TextExportMode TextExportMode { get; set; }
        public bool ShowGridLines { get; set; }
    }
}

namespace DevExpress.Xpf.Grid
{
    public class TableView
    {
        private bool autoWidth = true;

        public event CellValueChangedEventHandler CellValueChanging;

        public GridControl Grid { get; internal set; }

        public bool AutoWidth
        {
            get { return autoWidth; }
            set
            {
                autoWidth = value;
                Grid?.LayoutChanged();
            }
        }

        internal void OnCellValueChanging(CellValueChangedEventArgs e)
        {
            CellValueChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Sizes the columns to their content (columns without a set width).
        /// </summary>
        public void BestFitColumns()
        {
            // DevExpress measures each column's content here. This stub sets no column widths: it
            // only switches AutoWidth off, which calls the grid's LayoutChanged.
            AutoWidth = false;
        }

        /// <summary>
        /// Cell edits are written to the rows as they happen, so there is no open editor to post.
        /// </summary>
        public void PostEditor()
        {
        }

        public void MoveFocusedRow(int rowHandle)
        {
            Grid.SelectedItem = Grid.GetRow(rowHandle);
        }

        public void ExportToCsv(string filePath, CsvExportOptions options)
        {
            var columns = ExportColumns();
            var rows = Grid.Rows;
            var text = new StringBuilder();
            text.AppendLine(string.Join(options.Separator, columns.Select(c => CsvField(HeaderText(c), options.Separator))));
            for (int handle = 0; handle < rows.Count; handle++)
            {
                var row = rows[handle];
                text.AppendLine(string.Join(options.Separator, columns.Select(c => CsvField(CellText(handle, row, c, options.TextExportMode), options.Separator))));
            }
            File.WriteAllText(filePath, text.ToString(), Encoding.UTF8);
        }

        public void ExportToXlsx(string filePath, XlsxExportOptions options)
        {
            var columns = ExportColumns();
            var rows = Grid.Rows;
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            using (var package = new ExcelPackage(new FileInfo(filePath)))
            {
                var sheet = package.Workbook.Worksheets.Add("Sheet");
                sheet.View.ShowGridLines = options.ShowGridLines;
                for (int c = 0; c < columns.Length; c++)
                {
                    sheet.Cells[1, c + 1].Value = HeaderText(columns[c]);
                    sheet.Cells[1, c + 1].Style.Font.Bold = true;
                }
                for (int handle = 0; handle < rows.Count; handle++)
                {
                    for (int c = 0; c < columns.Length; c++)
                    {
                        var cell = sheet.Cells[handle + 2, c + 1];
                        if (options.TextExportMode == TextExportMode.Text)
                        {
                            cell.Value = Grid.GetDisplayText(handle, rows[handle], columns[c]);
                        }
                        else
                        {
                            var value = Grid.GetCellValue(handle, rows[handle], columns[c]);
                            cell.Value = value == null || value is string || value is decimal || value is DateTime || value.GetType().IsPrimitive ? value : value.ToString();
                            if (value is DateTime)
                            {
                                cell.Style.Numberformat.Format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                            }
                        }
                    }
                }
                package.Save();
            }
        }

        private GridColumn[] ExportColumns()
        {
            // This stub leaves columns that have EditSettings out of both exports, whereas
            // DevExpress exports those columns as well.
            return Grid.VisibleColumns.Where(c => c.AllowPrinting && c.EditSettings == null).ToArray();
        }

        private static string HeaderText(GridColumn column)
        {
            return column.Header != null ? column.Header.ToString() : column.FieldName;
        }

        private string CellText(int handle, object row, GridColumn column, TextExportMode mode)
        {
            if (mode == TextExportMode.Text)
            {
                return Grid.GetDisplayText(handle, row, column);
            }
            return Convert.ToString(Grid.GetCellValue(handle, row, column), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Quotes a field holding the separator, a quote or a line break, doubling its quotes.
        /// </summary>
        private static string CsvField(string text, string separator)
        {
            text = text ?? string.Empty;
            if (text.Contains(separator) || text.Contains("\"") || text.Contains("\n") || text.Contains("\r"))
            {
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            return text;
        }
    }
}
