/*
 * Checks that an uploaded form file is a real Excel workbook and copies it to a temporary path,
 * returning that path together with the original file name and MIME type. The collection overload
 * does the work and examines only the first file. The single-file overload wraps its argument in a
 * list and delegates to it. Failures are raised through NewBusinessException, with messages
 * localized by C.R.
 */
using Aspose.Cells;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.QuantumContexts;
using Quantum.Framework.WebApp.FileEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNetCore.Http
{
    /// <summary>
    /// FormFileCollectionExtensions Extensions
    /// </summary>
    public static class FormFileCollectionExtensions
    {
        /// <summary>
        /// 检查excle合法性，并转存文件到临时目录
        /// </summary>
        /// <param name="formFiles"></param>
        /// <returns></returns>
        public static async Task<Quantum.Framework.ImportExport.Abstractions.TempFileInfo> ValidateExcelAndSaveExcelToTempAsync(this IEnumerable<IFormFile> formFiles)
        {
            // Any files after the first are ignored. An empty collection raises the "upload a
            // file" error.
            var formFile = formFiles.FirstOrDefault();
            if (formFile == null)
            {
                throw NewBusinessException(C.R("请上传文件"));
            }

            using var fileStream = formFile.OpenReadStream();

            //验证附件格式
            FileFormatInfo fileFormatInfo = FileFormatUtil.DetectFileFormat(fileStream);

            // The format is detected from the stream's content, so the uploaded file name's
            // extension plays no part in this check.
            var fileFormats = new List<FileFormatType> { FileFormatType.Excel97To2003, FileFormatType.Xlsx };

            if (!fileFormats.Contains(fileFormatInfo.FileFormatType))
            {
                throw NewBusinessException(string.Format(C.R("文件类型必须是{0}或{1}"), "Xls", "Xlsx"));
            }
            if (fileStream.CanSeek)
            {
                fileStream.Seek(0, SeekOrigin.Begin);
            }

            //保存文件
            string fileType = fileFormatInfo.FileFormatType == FileFormatType.Xlsx ? ".xlsx" : ".xls";
            // The temp file's extension comes from the detected format, not from the uploaded
            // name: Xlsx gives ".xlsx", and the only other accepted format, Excel97To2003, gives
            // ".xls".
            var tempPath = FileHelper.GetRandomFullFilePath(fileType);

            //.Net 返回的名字就是有路径了，需要Path.GetFileName获取实际文件名
            string safeFileName = Path.GetFileName(formFile.FileName);
            // The copy is taken from formFile itself, not from the detection stream.
            // FileMode.Create overwrites any existing file at the generated path.
            using (FileStream fs = new FileStream(tempPath, FileMode.Create))
            {
                await formFile.CopyToAsync(fs);
            }

            // MIME is derived from the uploaded name's extension, so it can differ from the format
            // that was detected.
            return new Quantum.Framework.ImportExport.Abstractions.TempFileInfo
            {
                TempFilePath = tempPath,
                OriginalFileName = safeFileName,
                MIME = MimeTypes.GetMimeType(safeFileName)
            };
        }

        /// <summary>
        /// 检查excle合法性，并转存文件到临时目录
        /// </summary>
        /// <param name="formFile"></param>
        /// <returns></returns>
        public static async Task<Quantum.Framework.ImportExport.Abstractions.TempFileInfo> ValidateExcelAndSaveExcelToTempAsync(this IFormFile formFile)
        {
            // A null formFile becomes a list holding one null entry, so FirstOrDefault returns
            // null and the "upload a file" error is thrown.
            return await new List<IFormFile>
            {
                formFile
            }.ValidateExcelAndSaveExcelToTempAsync();
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write throw
        /// NewBusinessException(...) and the throw stays in the caller. It falls back to a plain
        /// Exception when no IBusinessExceptionFactory is registered.
        /// </summary>
        private static Exception NewBusinessException(string msg)
        {
            var factory = Quantum.Framework.QuantumContexts.Context.RootServiceProvider.GetService<IBusinessExceptionFactory>();
            if (factory == null)
            {
                return new Exception(msg);
            }
            return factory.NewBusinessException(msg);
        }
    }
}
