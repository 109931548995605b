// Stand-in for the Aspose.Cells spreadsheet library: a workbook kept in memory, loaded from and
// saved to xls or xlsx through NPOI, or saved as CSV; file format detection; the licence check.
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Aspose.Cells
{
    public class Workbook : IDisposable
    {
        private static readonly HSSFPalette _palette = new HSSFWorkbook().GetCustomPalette();

        /// <summary>A workbook with one empty sheet.</summary>
        public Workbook()
        {
            Worksheets.Add("Sheet1");
        }

        public Workbook(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                Load(stream);
            }
        }

        /// <summary>Loads an xls or xlsx, told apart by its content.</summary>
        public Workbook(Stream stream)
        {
            Load(stream);
        }

        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

        public Style CreateStyle() => new Style();

        public void Save(string fileName, SaveFormat saveFormat) => Save(fileName, saveFormat, null);

        public void Save(string fileName, SaveOptions saveOptions) => Save(fileName, saveOptions.SaveFormat, saveOptions);

        /// <summary>
        /// This stub holds no resources, so Dispose does nothing, whereas the library's
        /// Workbook.Dispose releases the memory the workbook holds.
        /// </summary>
        public void Dispose()
        {
        }

        private void Load(Stream stream)
        {
            using (var book = WorkbookFactory.Create(stream))
            {
                for (int i = 0; i < book.NumberOfSheets; i++)
                {
                    var sheet = book.GetSheetAt(i);
                    var worksheet = Worksheets.Add(sheet.SheetName);
                    worksheet.VisibilityType = book.IsSheetHidden(i) ? VisibilityType.Hidden : VisibilityType.Visible;
                    foreach (IRow row in sheet)
                    {
                        foreach (var cell in row.Cells)
                        {
                            var value = ReadValue(cell, cell.CellType);
                            if (value != null)
                            {
                                var target = worksheet.Cells[row.RowNum, cell.ColumnIndex];
                                // Loading keeps only each cell's value and number format, plus
                                // sheet names, visibility and the active sheet. Empty strings are
                                // dropped too. Fonts, fills, borders, widths, merged cells and
                                // comments of the file are lost, while the library's Workbook
                                // keeps them.
                                target.Style.Custom = cell.CellStyle.GetDataFormatString();
                                target.PutValue(value);
                            }
                        }
                    }
                }
                Worksheets.ActiveSheetIndex = book.ActiveSheetIndex;
            }
        }

        private static object ReadValue(ICell cell, CellType cellType)
        {
            switch (cellType)
            {
                case CellType.String:
                    return string.IsNullOrEmpty(cell.StringCellValue) ? null : cell.StringCellValue;
                case CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(cell) ? cell.DateCellValue : (object)cell.NumericCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.Formula:
                    return ReadValue(cell, cell.CachedFormulaResultType);
                default:
                    return null;
            }
        }

        private void Save(string fileName, SaveFormat saveFormat, SaveOptions saveOptions)
        {
            var provider = saveOptions?.LightCellsDataProvider;
            var sheets = Worksheets.ToList();
            if (saveFormat == SaveFormat.CSV)
            {
                var txtOptions = saveOptions as TxtSaveOptions ?? new TxtSaveOptions(SaveFormat.CSV);
                WriteCsv(fileName, Fill(sheets[0], 0, provider), txtOptions);
                return;
            }

            IWorkbook book = saveFormat == SaveFormat.Excel97To2003 ? new HSSFWorkbook() : new XSSFWorkbook();
            var styles = new Dictionary<string, ICellStyle>();
            for (int i = 0; i < sheets.Count; i++)
            {
                WriteSheet(book, sheets[i], Fill(sheets[i], i, provider), styles);
                if (sheets[i].VisibilityType == VisibilityType.Hidden)
                {
                    book.SetSheetHidden(i, SheetState.Hidden);
                }
            }
            book.SetActiveSheet(Worksheets.ActiveSheetIndex);
            book.SetSelectedTab(Worksheets.ActiveSheetIndex);
            using (var file = File.Create(fileName))
            {
                book.Write(file);
            }
        }

        /// <summary>
        /// The sheet's cells and those the provider fills for this file, in row and column order.
        /// Provider cells are not put into the sheet, so the next file starts from the same cells.
        /// </summary>
        private static List<Cell> Fill(Worksheet sheet, int sheetIndex, LightCellsDataProvider provider)
        {
            var cells = new Dictionary<(int Row, int Column), Cell>(sheet.Cells.All);
            if (provider != null && provider.StartSheet(sheetIndex))
            {
                for (int row; (row = provider.NextRow()) != -1;)
                {
                    provider.StartRow(new Row());
                    for (int column; (column = provider.NextCell()) != -1;)
                    {
                        var cell = new Cell(row, column, null);
                        provider.StartCell(cell);
                        cells[(row, column)] = cell;
                    }
                }
            }
            return cells.Values.OrderBy(x => x.Row).ThenBy(x => x.Column).ToList();
        }

        private static void WriteCsv(string fileName, List<Cell> cells, TxtSaveOptions options)
        {
            var valued = cells.Where(x => x.Value != null).ToList();
            var maxColumn = valued.Count == 0 ? -1 : valued.Max(x => x.Column);
            var rows = valued.ToLookup(x => x.Row);
            var lines = Enumerable.Range(0, valued.Count == 0 ? 0 : valued.Max(x => x.Row) + 1).Select(row =>
            {
                var values = new string[maxColumn + 1];
                foreach (var cell in rows[row])
                {
                    var value = cell.StringValue;
                    var quote = options.QuoteType == TxtValueQuoteType.Minimum && value.IndexOfAny(new[] { options.Separator, '"', '\r', '\n' }) >= 0;
                    values[cell.Column] = quote ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
                }
                return string.Join(options.Separator, values);
            });
            File.WriteAllLines(fileName, lines, options.Encoding);
        }

        private static void WriteSheet(IWorkbook book, Worksheet worksheet, List<Cell> cells, Dictionary<string, ICellStyle> styles)
        {
            var sheet = book.CreateSheet(worksheet.Name);
            foreach (var width in worksheet.Cells.ColumnWidths)
            {
                sheet.SetColumnWidth(width.Key, (int)Math.Min(255 * 256, width.Value * 256));
            }
            foreach (var cell in cells)
            {
                var target = GetCell(sheet, cell.Row, cell.Column);
                switch (cell.Value)
                {
                    case null:
                        break;
                    case string text:
                        if (text.Length > 0)
                        {
                            target.SetCellValue(text);
                        }
                        break;
                    case bool flag:
                        target.SetCellValue(flag);
                        break;
                    case DateTime date:
                        target.SetCellValue(date);
                        break;
                    default:
                        if (Cell.IsNumber(cell.Value))
                        {
                            target.SetCellValue(Convert.ToDouble(cell.Value));
                        }
                        else
                        {
                            target.SetCellValue(cell.Value.ToString());
                        }
                        break;
                }
                target.CellStyle = GetStyle(book, cell, styles);
            }
            foreach (var height in worksheet.Cells.RowHeights)
            {
                (sheet.GetRow(height.Key) ?? sheet.CreateRow(height.Key)).HeightInPoints = (float)height.Value;
            }
            if (worksheet.Comments.All.Count > 0)
            {
                var drawing = sheet.CreateDrawingPatriarch();
                var helper = book.GetCreationHelper();
                foreach (var comment in worksheet.Comments.All)
                {
                    var anchor = helper.CreateClientAnchor();
                    anchor.Col1 = comment.Column;
                    anchor.Row1 = comment.Row;
                    anchor.Col2 = comment.Column + 3;
                    anchor.Row2 = comment.Row + 4;
                    var note = drawing.CreateCellComment(anchor);
                    note.String = helper.CreateRichTextString(comment.Note);
                    GetCell(sheet, comment.Row, comment.Column).CellComment = note;
                }
            }
        }

        private static ICell GetCell(ISheet sheet, int row, int column)
        {
            var target = sheet.GetRow(row) ?? sheet.CreateRow(row);
            return target.GetCell(column) ?? target.CreateCell(column);
        }

        private static ICellStyle GetStyle(IWorkbook book, Cell cell, Dictionary<string, ICellStyle> styles)
        {
            var style = cell.Style;
            var numberFormat = style.Custom ?? (cell.Value is DateTime ? Cell.DefaultDateFormat : null);
            var key = style.Key(numberFormat);
            if (styles.TryGetValue(key, out var cellStyle))
            {
                return cellStyle;
            }
            cellStyle = book.CreateCellStyle();
            if (numberFormat != null)
            {
                cellStyle.DataFormat = book.CreateDataFormat().GetFormat(numberFormat);
            }
            if (style.Pattern == BackgroundType.Solid)
            {
                // Fill colours here, like font colours below, are rounded to the nearest standard
                // palette entry even for xlsx, whereas the library writes the exact colour to
                // xlsx.
                cellStyle.FillForegroundColor = ColorIndex(style.ForegroundColor);
                cellStyle.FillPattern = FillPattern.SolidForeground;
            }
            if (style.VerticalAlignment == TextAlignmentType.Center)
            {
                cellStyle.VerticalAlignment = VerticalAlignment.Center;
            }
            foreach (var border in style.Borders.All.Where(x => x.Value.LineStyle == CellBorderType.Thin))
            {
                switch (border.Key)
                {
                    case BorderType.TopBorder:
                        cellStyle.BorderTop = BorderStyle.Thin;
                        break;
                    case BorderType.BottomBorder:
                        cellStyle.BorderBottom = BorderStyle.Thin;
                        break;
                    case BorderType.LeftBorder:
                        cellStyle.BorderLeft = BorderStyle.Thin;
                        break;
                    case BorderType.RightBorder:
                        cellStyle.BorderRight = BorderStyle.Thin;
                        break;
                }
            }
            if (!style.Font.Color.IsEmpty)
            {
                var font = book.CreateFont();
                font.Color = ColorIndex(style.Font.Color);
                cellStyle.SetFont(font);
            }
            styles.Add(key, cellStyle);
            return cellStyle;
        }

        /// <summary>The nearest colour of the standard palette, which xls and xlsx both read.</summary>
        private static short ColorIndex(Color color) => _palette.FindSimilarColor(color.R, color.G, color.B).Indexed;
    }

    public class FileFormatInfo
    {
        internal FileFormatInfo(FileFormatType fileFormatType)
        {
            FileFormatType = fileFormatType;
        }

        public FileFormatType FileFormatType { get; }
    }

    public static class FileFormatUtil
    {
        /// <summary>
        /// Excel97To2003 for an OLE2 workbook, Xlsx for a package holding a workbook part, Unknown
        /// for anything else (an OLE2 or zip file without a workbook, text, an image).
        /// </summary>
        public static FileFormatInfo DetectFileFormat(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            try
            {
                using (var book = WorkbookFactory.Create(copy))
                {
                    return new FileFormatInfo(book is HSSFWorkbook ? FileFormatType.Excel97To2003 : FileFormatType.Xlsx);
                }
            }
            catch (Exception)
            {
                return new FileFormatInfo(FileFormatType.Unknown);
            }
        }
    }

    /// <summary>The licence check of the spreadsheet library: this stand-in refuses every licence.</summary>
    public class License
    {
        public void SetLicense(Stream stream)
        {
            // This stub throws for every stream, whereas the library's License.SetLicense accepts
            // a valid licence file and throws only for one it rejects.
            throw new InvalidOperationException("The spreadsheet stand-in accepts no licence.");
        }
    }
}
