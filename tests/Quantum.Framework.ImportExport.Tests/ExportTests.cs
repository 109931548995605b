/*
 * Runs exports the way a caller would. The Export helper begins an ExportTask, describes six
 * OrderLine columns by reflection, builds the file with ExportExcelBuilder and completes the task
 * with that file, then returns the file together with the progress read back. The tests cover
 * splitting rows into numbered workbooks in a zip, CSV quoting, releasing the rows when the build
 * throws, and the formatting done by NewUIExportDataProvider.
 */
using Aspose.Cells;
using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.ImportExport.Abstractions.Export;
using Quantum.Framework.ImportExport.DTO.Enums;
using Quantum.Framework.QuantumContexts;
using Microsoft.Extensions.DependencyInjection;
using System.IO.Compression;
using Xunit;

namespace Quantum.Framework.ImportExport.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// This order is the cell order in every export, and Row reads the cells back by the same
        /// index.
        /// </summary>
        private static readonly string[] Columns = { "OrderNo", "Status", "Quantity", "ShipDate", "Price", "Warehouse" };

        /// <summary>
        /// Row n gets order SO-n and ships on day n of March, so count must stay within 31;
        /// Warehouse stays null.
        /// </summary>
        private static List<OrderLine> Lines(int count) => Enumerable.Range(1, count)
            .Select(x => new OrderLine { OrderNo = "SO-" + x, Status = "S", Quantity = x, ShipDate = new DateTime(2026, 3, x, 8, 30, 0), Price = 1234.5m })
            .ToList();

        /// <summary>As a caller runs an export: the task begun, the file built, the task completed.</summary>
        private static async Task<(TempFileInfo File, ExportTaskResult Progress)> Export(ExcelFormat format, int maxRows, List<OrderLine> rows, bool newUI)
        {
            using var scope = Context.CreateScopeWithWorkContextForNewTask();
            var services = scope.WorkContext.ServiceProvider;
            var task = services.GetRequiredService<ExportTask>();
            // The id returned here is what GetExportTaskProgress reads at the end, and rows.Count
            // is declared as the total.
            var taskId = await task.BeginTask(Guid.NewGuid().ToString("N"), rows.Count, "lines");
            var option = new ExportExcelBuilderOption { SheetName = "Lines", FileName = "Lines", ExcelFormat = format, ExcelMaxRows = maxRows };
            // When this stays null the CSV shows no column formatting: the plain CSV test expects
            // full date-times and 1234.5.
            GetExportDataProvider<OrderLine> provider = null;
            if (newUI)
            {
                option.ConvertDic["Status"] = x => x == "S" ? "Shipped" : x;
                provider = (exportTask, builderOption, workbook, buildInfo, cells) => new NewUIExportDataProvider<OrderLine>(exportTask, builderOption, workbook, buildInfo, cells);
            }
            var cells = Columns.Select(x => typeof(OrderLine).GetProperty(x)).Select(x => new ExportCellInfo
            {
                PropertyInfo = x,
                FieldType = x.PropertyType,
                DisplayName = x.Name,
                FormatString = x.Name == "ShipDate" ? "yyyy-MM-dd" : x.Name == "Price" ? "0.00" : null,
            }).ToList();

            var file = services.GetRequiredService<ExportExcelBuilder>().ExcelExport(option, rows, cells, (level, message) => { }, provider);
            await task.SetCompleted(file);
            return (file, await task.GetExportTaskProgress(taskId));
        }

        private static string[] Row(Worksheet sheet, int row) => Enumerable.Range(0, Columns.Length).Select(x => sheet.Cells[row, x].StringValue).ToArray();

        [Theory]
        [InlineData(5, new[] { 2, 2, 1 })]
        [InlineData(4, new[] { 2, 2 })]
        public async Task RowsPastExcelMaxRowsAreSplitIntoNumberedFilesZipped(int count, int[] rowsPerFile)
        {
            // With ExcelMaxRows 2, five rows become files of 2, 2 and 1 rows and four rows become
            // two full files, and both cases end up zipped.
            var (file, progress) = await Export(ExcelFormat.Xlsx, 2, Lines(count), false);

            Assert.Equal((ExportProcessStatus.Completed, count, file.TempFilePath), (progress.Status, progress.ExecutedCount, progress.ExportFile));
            Assert.EndsWith(".zip", progress.OriginalFileName);
            using var zip = ZipFile.OpenRead(file.TempFilePath);
            // Entries are named from the file name plus a three-digit number counting from 001, in
            // row order.
            Assert.Equal(rowsPerFile.Select((x, i) => $"Lines{i + 1:000}.xlsx"), zip.Entries.Select(x => x.FullName));
            var exported = new List<string>();
            for (int i = 0; i < zip.Entries.Count; i++)
            {
                using var stream = new MemoryStream();
                zip.Entries[i].Open().CopyTo(stream);
                stream.Position = 0;
                var sheet = new Workbook(stream).Worksheets["Lines"];
                Assert.Equal(Columns, Row(sheet, 0));
                // MaxDataRow is the zero-based index of the last row with data; the title is row
                // 0, so a file with 2 data rows gives 2.
                Assert.Equal(rowsPerFile[i], sheet.Cells.MaxDataRow);
                exported.AddRange(Enumerable.Range(1, sheet.Cells.MaxDataRow).Select(x => sheet.Cells[x, 0].StringValue));
            }
            // The first column of all files, read in entry order, must match the input order, so
            // no row is lost, repeated or moved.
            Assert.Equal(Lines(count).Select(x => x.OrderNo), exported);
        }

        [Fact]
        public async Task CsvHasATitleLineAndTheRowsAsTextQuotedWhereNeeded()
        {
            var rows = Lines(2);
            // A comma and embedded quotes make this field quoted with each quote doubled, and the
            // other row's null Warehouse leaves an empty last field.
            rows[0].Warehouse = "North, \"dock\" 2";
            var (file, _) = await Export(ExcelFormat.Csv, 100, rows, false);

            Assert.Equal(new[]
            {
                "OrderNo,Status,Quantity,ShipDate,Price,Warehouse",
                "SO-1,S,1,2026-03-01 08:30:00,1234.5,\"North, \"\"dock\"\" 2\"",
                "SO-2,S,2,2026-03-02 08:30:00,1234.5,",
            }, File.ReadAllLines(file.TempFilePath));
        }

        [Fact]
        public void FailedExportReleasesItsRows()
        {
            bool released = false;
            // The finally block runs only after enumeration enters the try, so released proves the
            // builder started reading rows and then finished or disposed the enumerator.
            IEnumerable<OrderLine> Rows()
            {
                try
                {
                    yield return Lines(1)[0];
                }
                finally
                {
                    released = true;
                }
            }
            using var scope = Context.CreateScopeWithWorkContextForNewTask();
            var option = new ExportExcelBuilderOption { SheetName = "Lines", FileName = "Lines", ExcelFormat = ExcelFormat.Xlsx };
            // The only cell names a field Missing and has no PropertyInfo, and the test expects
            // ExcelExport to throw on it.
            var cells = new List<ExportCellInfo> { new ExportCellInfo { FieldName = "Missing", DisplayName = "Missing" } };

            Assert.ThrowsAny<Exception>(() => scope.WorkContext.ServiceProvider.GetRequiredService<ExportExcelBuilder>().ExcelExport(option, Rows(), cells, (level, message) => { }));
            Assert.True(released);
        }

        [Fact]
        public async Task NewUIProviderFormatsDatesAndDecimalsAndConverts()
        {
            var (xlsx, _) = await Export(ExcelFormat.Xlsx, 100, Lines(1), true);
            var (csv, _) = await Export(ExcelFormat.Csv, 100, Lines(1), true);

            // Status S is converted through ConvertDic, the date and price take their format
            // strings, and the null Warehouse reads as empty.
            var expected = new[] { "SO-1", "Shipped", "1", "2026-03-01", "1234.50", "" };
            Assert.Equal(expected, Row(new Workbook(xlsx.TempFilePath).Worksheets["Lines"], 1));
            Assert.Equal(string.Join(",", expected), File.ReadAllLines(csv.TempFilePath)[1]);
        }
    }
}
