/*
 * Checks that uploaded workbooks are stored under the extension of the format found in their
 * bytes, not their name. It also checks that a missing upload or a non-Excel file is refused with
 * a business message.
 */
using Aspose.Cells;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Quantum.Framework.ImportExport.Tests
{
    public class UploadTests
    {
        [Theory]
        [InlineData(SaveFormat.Xlsx, ".xlsx")]
        [InlineData(SaveFormat.Excel97To2003, ".xls")]
        public async Task WorkbookIsStoredWithTheExtensionOfItsDetectedFormat(SaveFormat format, string extension)
        {
            // GetTempFileName creates an empty file; the workbook is then written into it in the
            // format under test.
            var path = Path.GetTempFileName();
            using (var workbook = new Workbook())
            {
                workbook.Worksheets.First().Cells[0, 0].PutValue("x");
                workbook.Save(path, format);
            }

            // "upload.bin" gives no hint of the format, so the stored extension can only come from
            // the content. The original name is still reported unchanged.
            var stored = await TestHost.FormFile(File.ReadAllBytes(path), "upload.bin").ValidateExcelAndSaveExcelToTempAsync();

            Assert.Equal((extension, "upload.bin"), (Path.GetExtension(stored.TempFilePath), stored.OriginalFileName));
            // The stored file must be byte-for-byte the uploaded one.
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(stored.TempFilePath));
        }

        [Fact]
        public async Task NoFileOrANonExcelFileIsRefused()
        {
            // An empty file list is refused before any content is read.
            var none = await Assert.ThrowsAsync<TestHost.BusinessException>(() => new List<IFormFile>().ValidateExcelAndSaveExcelToTempAsync());
            // CSV text named ".xlsx" is refused, so the extension in the name is not enough to
            // pass.
            var text = await Assert.ThrowsAsync<TestHost.BusinessException>(() => TestHost.FormFile("a,b\n1,2"u8.ToArray(), "data.xlsx").ValidateExcelAndSaveExcelToTempAsync());

            Assert.Equal(("请上传文件", "文件类型必须是Xls或Xlsx"), (none.Message, text.Message));
        }
    }
}
