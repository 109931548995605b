// Stand-in for the Aspose.Cells spreadsheet library: the cells of a sheet (0-based, created on
// access), a cell's typed value and the text a user sees of it.
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aspose.Cells
{
    public class Cells
    {
        private int _maxDataRow = -1;
        private int _maxDataColumn = -1;
        private bool _maxStale;

        internal Dictionary<(int Row, int Column), Cell> All { get; } = new Dictionary<(int Row, int Column), Cell>();

        internal Dictionary<int, double> ColumnWidths { get; } = new Dictionary<int, double>();

        internal Dictionary<int, double> RowHeights { get; } = new Dictionary<int, double>();

        /// <summary>The style a new cell starts with; ApplyStyle changes it.</summary>
        private readonly Style _sheetStyle = new Style();

        public Cell this[int row, int column]
        {
            get
            {
                if (!All.TryGetValue((row, column), out var cell))
                {
                    cell = new Cell(row, column, this);
                    cell.Style.Copy(_sheetStyle);
                    All.Add((row, column), cell);
                }
                return cell;
            }
        }

        /// <summary>The highest row index that holds a value, -1 when none does.</summary>
        public int MaxDataRow
        {
            get
            {
                RefreshMax();
                return _maxDataRow;
            }
        }

        /// <summary>The highest column index that holds a value, -1 when none does.</summary>
        public int MaxDataColumn
        {
            get
            {
                RefreshMax();
                return _maxDataColumn;
            }
        }

        public void SetColumnWidth(int column, double width) => ColumnWidths[column] = width;

        public void SetRowHeight(int row, double height) => RowHeights[row] = height;

        public void ApplyStyle(Style style, StyleFlag flag)
        {
            foreach (var target in All.Values.Select(x => x.Style).Append(_sheetStyle))
            {
                if (flag.All)
                {
                    target.CopyFormatting(style);
                }
                if (flag.NumberFormat)
                {
                    target.Custom = style.Custom;
                }
            }
        }

        public void ClearContents(int startRow, int startColumn, int endRow, int endColumn)
        {
            foreach (var cell in All.Values.Where(x => x.Row >= startRow && x.Row <= endRow && x.Column >= startColumn && x.Column <= endColumn))
            {
                cell.PutValue(null);
            }
        }

        internal void ValueChanged(Cell cell)
        {
            if (cell.Value == null)
            {
                _maxStale = true;
                return;
            }
            _maxDataRow = Math.Max(_maxDataRow, cell.Row);
            _maxDataColumn = Math.Max(_maxDataColumn, cell.Column);
        }

        private void RefreshMax()
        {
            if (!_maxStale)
            {
                return;
            }
            var withValue = All.Values.Where(x => x.Value != null).ToList();
            _maxDataRow = withValue.Count == 0 ? -1 : withValue.Max(x => x.Row);
            _maxDataColumn = withValue.Count == 0 ? -1 : withValue.Max(x => x.Column);
            _maxStale = false;
        }
    }

    public class Cell
    {
        /// <summary>Written to a date that has no number format of its own.</summary>
        internal const string DefaultDateFormat = "yyyy-mm-dd hh:mm:ss";

        private static readonly DataFormatter _formatter = new DataFormatter(CultureInfo.InvariantCulture);
        private readonly Cells _owner;
        private object _value;

        /// <summary>A cell of a sheet, or with no owner a cell that a LightCellsDataProvider fills.</summary>
        internal Cell(int row, int column, Cells owner)
        {
            Row = row;
            Column = column;
            _owner = owner;
        }

        internal int Row { get; }

        internal int Column { get; }

        internal Style Style { get; } = new Style();

        /// <summary>The value as it was put: text, a number, a bool or a DateTime; null when empty.</summary>
        public object Value
        {
            get => _value;
            set
            {
                _value = value is char c ? c.ToString() : value;
                _owner?.ValueChanged(this);
            }
        }

        /// <summary>The text a user sees: numbers and dates in the cell's number format, "" when empty.</summary>
        public string StringValue
        {
            get
            {
                switch (_value)
                {
                    case null:
                        return string.Empty;
                    case string text:
                        return text;
                    case bool flag:
                        return flag ? "TRUE" : "FALSE";
                    case DateTime date:
                        return _formatter.FormatRawCellContents(DateUtil.GetExcelDate(date), -1, Style.Custom ?? DefaultDateFormat);
                }
                if (!IsNumber(_value))
                {
                    return _value.ToString();
                }
                if (!string.IsNullOrEmpty(Style.Custom) && Style.Custom != "General" && Style.Custom != "@")
                {
                    return _formatter.FormatRawCellContents(Convert.ToDouble(_value), -1, Style.Custom);
                }
                return _value is double number ? number.ToString("G15", CultureInfo.InvariantCulture) : Convert.ToString(_value, CultureInfo.InvariantCulture);
            }
        }

        public void PutValue(object value) => Value = value;

        public void SetStyle(Style style) => Style.Copy(style);

        internal static bool IsNumber(object value)
        {
            var code = Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }
    }

    /// <summary>The row a LightCellsDataProvider is about to fill.</summary>
    public class Row
    {
        internal Row()
        {
        }
    }
}
