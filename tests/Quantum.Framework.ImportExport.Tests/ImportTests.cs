/*
 * Drives imports end to end. A template is downloaded from ImportExcelBuilder and filled, or a
 * workbook is built by hand, and then uploaded to DataImportExecutor, whose task is polled until
 * it ends. The saver passes each grouped order to DataProcessor and records the orders it accepts,
 * so the tests can compare saved orders, progress counts and the error workbook. Other tests call
 * CreateErrorExcel directly, or check that an upload matching no template is refused before any
 * task id is returned.
 */
using Aspose.Cells;
using Microsoft.Extensions.DependencyInjection;
using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.ImportExport.Util;
using System.Collections.Concurrent;
using Xunit;

namespace Quantum.Framework.ImportExport.Tests
{
    public class ImportTests
    {
        /// <summary>Saves each order concurrently; an order with a line whose quantity is not above 0 fails.</summary>
        private static ImportDataSaverDelegate<OrderImport> Saver(ConcurrentBag<OrderImport> saved) => (workContext, mode, results, task) =>
            DataProcessor.ProcessConcurrentlyAsync(workContext, results, task, (context, item) =>
            {
                // Throwing here fails only this order, and the message becomes its error text in
                // the error workbook, as the first test checks; accepted orders go into the shared
                // bag.
                if (item.Row.Lines.Any(x => x.Quantity <= 0))
                {
                    throw new Exception($"{item.Row.Order.OrderNo} quantity must be above 0");
                }
                saved.Add(item.Row);
                return Task.CompletedTask;
            });

        /// <summary>The downloaded template, filled row by row from the data start line.</summary>
        private static async Task<byte[]> FilledTemplate(string configId, Action<Workbook> edit, Dictionary<string, object[][]> rows)
        {
            using var scope = TestHost.Services.CreateScope();
            var path = (await scope.ServiceProvider.GetRequiredService<ImportExcelBuilder>().BuildImportTemplate(configId)).TempFilePath;
            using var workbook = new Workbook(path);
            foreach (var sheet in rows)
            {
                Fill(workbook.Worksheets[sheet.Key], 1, sheet.Value);
            }
            edit?.Invoke(workbook);
            workbook.Save(path, SaveFormat.Xlsx);
            return File.ReadAllBytes(path);
        }

        private static void Fill(Worksheet sheet, int firstRow, object[][] rows)
        {
            for (int r = 0; r < rows.Length; r++)
            {
                for (int c = 0; c < rows[r].Length; c++)
                {
                    sheet.Cells[firstRow + r, c].PutValue(rows[r][c]);
                }
            }
        }

        private static async Task<ImportTaskResult> Import(byte[] data, ConcurrentBag<OrderImport> saved)
        {
            using var scope = TestHost.Services.CreateScope();
            var executor = scope.ServiceProvider.GetRequiredService<DataImportExecutor>();
            // The upload returns a task id, and the loop below polls its progress because the
            // import may still be running.
            var taskId = await executor.ImportExcelAsync(TestHost.FormFile(data, "orders.xlsx"), Saver(saved));
            // The loop makes up to 300 reads 100 ms apart, about 30 seconds, before giving up with
            // the task id as the message; a null result counts as not finished.
            for (int i = 0; i < 300; i++)
            {
                var result = await executor.GetImportTaskProgress(taskId);
                if (result?.Status == ImportProcessStatus.Completed || result?.Status == ImportProcessStatus.Error)
                {
                    return result;
                }
                await Task.Delay(100);
            }
            throw new TimeoutException(taskId);
        }

        [Fact]
        public async Task FilledTemplateIsSavedAndRejectedRowsGoToTheErrorWorkbook()
        {
            // Two orders and four lines: SO-1 is valid, SO-2 has a line with quantity 0, and SO-9
            // has a line but no order.
            var upload = await FilledTemplate("orders", null, new Dictionary<string, object[][]>
            {
                ["Orders"] = new[] { new object[] { "SO-1", "ACME", "Shipped" }, new object[] { "SO-2", "Globex", null } },
                ["Lines"] = new[]
                {
                    new object[] { "SO-1", "A-100", 5, "North" },
                    new object[] { "SO-1", "A-200", 2, null },
                    new object[] { "SO-2", "B-100", 0, null },
                    new object[] { "SO-9", "Z-1", 1, null },
                },
            });
            var saved = new ConcurrentBag<OrderImport>();

            var result = await Import(upload, saved);

            var order = Assert.Single(saved);
            // The saved order carries stored codes, not display text: Shipped becomes S and the
            // line's North becomes WH01, while a blank warehouse stays null.
            Assert.Equal(("SO-1", "ACME", "S"), (order.Order.OrderNo, order.Order.Customer, order.Order.Status));
            Assert.Equal(new[] { ("A-100", 5, "WH01"), ("A-200", 2, null) }, order.Lines.Select(x => (x.Sku, x.Quantity, x.Warehouse)));
            // Three items are counted, SO-1, SO-2 and the orphan SO-9 line; only SO-1 succeeds, so
            // the task completes without success.
            Assert.Equal((ImportProcessStatus.Completed, false, 3, 3, 1, 2), (result.Status, result.IsSuccess, result.TotalCount, result.ExecutedCount, result.SucceededCount, result.FailedCount));
            Assert.StartsWith("ordersErrorData", result.OriginalFileName);

            using var errors = new Workbook(result.ErrorFile);
            var orders = errors.Worksheets["Orders"].Cells;
            // SO-2's blank Status comes back as N, column 3 stays empty and the saver's exception
            // message sits in column 4; MaxDataRow 1 shows SO-2 is the only failed order here.
            Assert.Equal(new[] { "SO-2", "Globex", "N", "", "SO-2 quantity must be above 0" }, Enumerable.Range(0, 5).Select(x => orders[1, x].StringValue));
            Assert.Equal(1, orders.MaxDataRow);
            var lines = errors.Worksheets["Lines"].Cells;
            // On the Lines sheet the orphan SO-9 line comes first, with its message in column 5,
            // and SO-2's rejected line follows on row 2.
            Assert.Equal(new[] { "SO-9", "Z-1", "1", "", "", "无对应主数据" }, Enumerable.Range(0, 6).Select(x => lines[1, x].StringValue));
            Assert.Equal(new[] { "SO-2", "B-100", "0" }, Enumerable.Range(0, 3).Select(x => lines[2, x].StringValue));
        }

        /// <summary>
        /// A blank Customer, or text in the Int32 Quantity column, ends the whole task in Error
        /// with Msg set to the fixed prefix plus the expected cell message, and nothing is saved
        /// even though the other cells are valid.
        /// </summary>
        [Theory]
        [InlineData("", 1, "工作表Orders第2行Customer字段的值不能为空")]
        [InlineData("ACME", "many", "工作表Lines第2行Quantity字段的值many不能转换为Int32")]
        public async Task UnreadableCellEndsTheTaskInError(string customer, object quantity, string message)
        {
            var upload = await FilledTemplate("orders", null, new Dictionary<string, object[][]>
            {
                ["Orders"] = new[] { new object[] { "SO-1", customer } },
                ["Lines"] = new[] { new object[] { "SO-1", "A-100", quantity } },
            });
            var saved = new ConcurrentBag<OrderImport>();

            var result = await Import(upload, saved);

            Assert.Equal((ImportProcessStatus.Error, "读取Excel异常：" + message), (result.Status, result.Msg));
            Assert.Empty(saved);
        }

        [Fact]
        public async Task MergedSheetUploadIsFoundByItsHeaderAndGroupedByKey()
        {
            // This workbook has a single Orders sheet with the header on row 0, order and line
            // columns side by side, and no TemplateGuid sheet; the importer must still match it to
            // a template by its header.
            var upload = Path.GetTempFileName();
            using (var workbook = new Workbook())
            {
                workbook.Worksheets.Clear();
                Fill(workbook.Worksheets.Add("Orders"), 0, new[]
                {
                    new object[] { "OrderNo", "Customer", "Status", "Sku", "Quantity", "Warehouse" },
                    new object[] { "SO-5", "Initech", null, "C-1", 3, "North" },
                    new object[] { "SO-5", "Initech", null, "C-2", 4, null },
                    new object[] { "SO-6", "Hooli", "Shipped", "D-1", 1, null },
                });
                workbook.Save(upload, SaveFormat.Xlsx);
            }
            var saved = new ConcurrentBag<OrderImport>();

            var result = await Import(File.ReadAllBytes(upload), saved);

            // Rows that share an order number are grouped into one order: SO-5 gets lines C-1 and
            // C-2, and its blank Status is saved as N.
            Assert.Equal((ImportProcessStatus.Completed, true, 2), (result.Status, result.IsSuccess, result.SucceededCount));
            var orders = saved.OrderBy(x => x.Order.OrderNo).ToList();
            Assert.Equal(new[] { ("SO-5", "N", "C-1,C-2"), ("SO-6", "S", "D-1") }, orders.Select(x => (x.Order.OrderNo, x.Order.Status, string.Join(",", x.Lines.Select(l => l.Sku)))));
            Assert.Equal("WH01", orders[0].Lines[0].Warehouse);
        }

        [Fact]
        public void MergedErrorWorkbookTakesALineWithoutItsOrderAndAnOrderWithoutLines()
        {
            using var scope = TestHost.Services.CreateScope();
            var orphan = new ImportItemResult<OrderImport>(new OrderImport { Lines = new List<OrderLine> { new OrderLine { OrderNo = "SO-9", Sku = "Z-1" } } }) { IsNullMain = true, Message = "无对应主数据" };
            var noLines = new ImportItemResult<OrderImport>(new OrderImport { Order = new Order { OrderNo = "SO-3" } }) { Message = "refused" };

            var file = scope.ServiceProvider.GetRequiredService<ImportExcelBuilder>().CreateErrorExcel(TestHost.Configs[1], new List<ImportItemResult<OrderImport>> { noLines, orphan });

            using var errors = new Workbook(file.TempFilePath);
            var cells = errors.Worksheets["Orders"].Cells;
            // The orphan fills row 1 even though it is second in the list: its order number comes
            // from its line, the order columns stay empty, Quantity reads 0 and the message sits
            // in column 7.
            Assert.Equal(new[] { "SO-9", "", "", "Z-1", "0", "", "", "无对应主数据" }, Enumerable.Range(0, 8).Select(x => cells[1, x].StringValue));
        }

        [Fact]
        public async Task UploadThatMatchesNoTemplateIsRefused()
        {
            // The two uploads are a downloaded template with TemplateGuid cell [1,1] changed to
            // true, and a workbook with no TemplateGuid sheet whose only header is Unknown.
            var flagChanged = await FilledTemplate("orders", x => x.Worksheets["TemplateGuid"].Cells[1, 1].PutValue(true), new Dictionary<string, object[][]>());
            var noGuid = Path.GetTempFileName();
            using (var workbook = new Workbook())
            {
                workbook.Worksheets.First().Cells[0, 0].PutValue("Unknown");
                workbook.Save(noGuid, SaveFormat.Xlsx);
            }
            using var scope = TestHost.Services.CreateScope();
            var executor = scope.ServiceProvider.GetRequiredService<DataImportExecutor>();

            // ImportExcelAsync itself refuses both uploads with a BusinessException, so no task id
            // comes back and the saver with its null bag is never used.
            var changed = await Assert.ThrowsAsync<TestHost.BusinessException>(() => executor.ImportExcelAsync(TestHost.FormFile(flagChanged, "a.xlsx"), Saver(null)));
            var unmatched = await Assert.ThrowsAsync<TestHost.BusinessException>(() => executor.ImportExcelAsync(TestHost.FormFile(File.ReadAllBytes(noGuid), "b.xlsx"), Saver(null)));

            Assert.Equal(("导入模板的合并页签属性已经发生变化，请下载最新的模板", "没有匹配到导入模板"), (changed.Message, unmatched.Message));
        }
    }
}
