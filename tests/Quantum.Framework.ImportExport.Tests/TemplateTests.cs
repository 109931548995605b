/*
 * Builds import templates from the configs in TestHost and checks the resulting workbook: its
 * sheets, header titles, marker row, hidden id sheet and cell comments. Aspose.Cells reads the
 * values and NPOI reads the comments. It also checks the exceptions for an unknown id and an
 * inactive config.
 */
using Aspose.Cells;
using Microsoft.Extensions.DependencyInjection;
using NPOI.SS.UserModel;
using Quantum.Framework.ImportExport.Abstractions;
using Xunit;

namespace Quantum.Framework.ImportExport.Tests
{
    public class TemplateTests
    {
        private static ImportExcelBuilder Builder(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<ImportExcelBuilder>();

        /// <summary>
        /// Reads row cells from column 0 through the sheet's last data column, so cells left blank
        /// in that row come back as "". For example, the Status marker is blank while the title row
        /// still fills three columns.
        /// </summary>
        private static string[] Row(Worksheet sheet, int row) => Enumerable.Range(0, sheet.Cells.MaxDataColumn + 1).Select(x => sheet.Cells[row, x].StringValue).ToArray();

        [Fact]
        public async Task TemplateHasASheetPerSequenceWithTitlesMarkersAndItsId()
        {
            using var scope = TestHost.Services.CreateScope();
            // "orders" is the non-merged config, so its fields split over two sheets by sequence
            // number 1 and 2, plus the id sheet.
            var template = await Builder(scope).BuildImportTemplate("orders");

            Assert.Equal(("orders.xlsx", ".xlsx"), (template.OriginalFileName, Path.GetExtension(template.TempFilePath)));
            using var workbook = new Workbook(template.TempFilePath);
            Assert.Equal(new[] { "Orders", "Lines", "TemplateGuid" }, workbook.Worksheets.Select(x => x.Name));
            Assert.Equal(new[] { "OrderNo", "Customer", "Status" }, Row(workbook.Worksheets["Orders"], 0));
            // A key and required field gets the combined marker, a required field gets the
            // required marker, and a plain field like Status gets none.
            Assert.Equal(new[] { "(关键字段,必填)", "(必填)", "" }, Row(workbook.Worksheets["Orders"], 1));
            // OrderNo is configured only on the Orders sheet, yet it heads the Lines sheet with
            // its key marker, so the builder repeats the key field on later sheets.
            Assert.Equal(new[] { "OrderNo", "Sku", "Quantity", "Warehouse" }, Row(workbook.Worksheets["Lines"], 0));
            Assert.Equal(new[] { "(关键字段,必填)", "(必填)", "", "" }, Row(workbook.Worksheets["Lines"], 1));
            var guid = workbook.Worksheets["TemplateGuid"];
            Assert.Equal((VisibilityType.Hidden, "orders"), (guid.VisibilityType, guid.Cells[1, 0].StringValue));
            Assert.Equal("false", guid.Cells[1, 1].StringValue, ignoreCase: true);

            // NPOI reads the Customer title's cell comment, which comes from that field's
            // COLUMN_COMMENT.
            using var file = WorkbookFactory.Create(template.TempFilePath);
            Assert.Equal("customer code", file.GetSheet("Orders").GetRow(0).GetCell(1).CellComment.String.String);
        }

        [Fact]
        public async Task UnknownOrInactiveTemplateGivesItsMessage()
        {
            using var scope = TestHost.Services.CreateScope();

            // "nope" matches no config, so the getter returns null. "orders-off" exists but has
            // IS_ACTIVE false, so each case takes its own exception path.
            var unknown = await Assert.ThrowsAsync<TestHost.BusinessException>(() => Builder(scope).BuildImportTemplate("nope"));
            var inactive = await Assert.ThrowsAsync<TestHost.BusinessException>(() => Builder(scope).BuildImportTemplate("orders-off"));

            // Both messages embed the id passed in; the unknown-id text puts it straight after
            // "Id" with no separator.
            Assert.Equal(("导入模板Idnope不存在", "导入模板orders-off未启用"), (unknown.Message, inactive.Message));
        }
    }
}
