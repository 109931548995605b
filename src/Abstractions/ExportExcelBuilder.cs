/*
 * Writes a data sequence to one or more Excel or CSV files through Aspose.Cells light-cells
 * saving, then hands the result to the file service. ExcelExport builds one workbook with one
 * sheet and saves it once per output file. Each save uses a data provider that pulls rows from a
 * shared enumerator, and saving goes on while the shared build info asks for another file. A
 * trailing empty file is dropped, several files are zipped by CompressFiles, and the single file
 * or zip is passed to the file service, whose returned path goes into the result. BuildSaveOptions
 * picks per-format save options and SubSheetName shortens long sheet names.
 */
using Aspose.Cells;
using Microsoft.Extensions.Logging;
using MimeKit;
using Quantum.Framework.ImportExport.Abstractions.Export;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.ImportExport.DTO.Enums;
using Quantum.Framework.WebApp.FileEx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Quantum.Framework.ImportExport.Abstractions
{
    public class ExportExcelBuilder
    {
        /// <summary>
        /// Not used by the builder itself; it is only handed to each data provider it creates.
        /// </summary>
        private readonly ExportTask _exportTask;
        private readonly IFileService _fileService;

        public ExportExcelBuilder(ExportTask exportTask, IFileService fileService)
        {
            this._exportTask = exportTask;
            this._fileService = fileService;
        }

        public TempFileInfo ExcelExport<T>(ExportExcelBuilderOption builderOption, IEnumerable<T> datas, List<ExportCellInfo> cells, Log log, GetExportDataProvider<T> getExportDataProvider = null)
             where T : class
        {
            // One enumerator serves every file, so each new file resumes at the row where the
            // previous one stopped instead of starting the sequence again. It is disposed when the
            // export returns or fails.
            using var enumerator = datas.GetEnumerator();
            // The provider receives this object, and the loop below reads its IsBreak, NextFile
            // and NewFileHasLine flags after each save.
            ExportExcelBuildInfo<T> exportExcelBuildInfo = new ExportExcelBuildInfo<T>() { Enumerator = enumerator };

            var workbook = new Workbook();
            // A new Workbook starts with a default sheet; clearing it leaves exactly the one named
            // sheet below.
            workbook.Worksheets.Clear();
            Worksheet worksheet = workbook.Worksheets.Add(SubSheetName(builderOption.SheetName));
           

            // Column i takes the width of cells[i], and a null width keeps the default. Every file
            // inherits these widths, because the same workbook is saved again for each one.
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].Width != null)
                {
                    worksheet.Cells.SetColumnWidth(i, cells[i].Width.Value);
                }
            }


            Stopwatch stopwatch = new Stopwatch();
            List<TempFileInfo> tempFiles = new List<TempFileInfo>();
            int saveCount = 0;
            do
            {
                stopwatch.Restart();
                saveCount++;

                (SaveFormat saveFormat, string fileName, string tempFilePath) = ImportExcelBuilder.GetTempExcel(builderOption.ExcelFormat);

                log(LogLevel.Information, $"第{saveCount}个文件开始创建，{tempFilePath}");

                // A new provider is built for every file, so its own state starts fresh while the
                // enumerator carries on. A supplied factory replaces the default
                // ExportDataProvider.
                var dataProvider = getExportDataProvider == null ? new ExportDataProvider<T>(_exportTask, builderOption, workbook, exportExcelBuildInfo, cells) : getExportDataProvider(_exportTask, builderOption, workbook, exportExcelBuildInfo, cells);

                var saveOptions = BuildSaveOptions(builderOption.ExcelFormat, dataProvider);


                // Rows are written by the light-cells provider while Save runs, rather than being
                // placed in the workbook's cells beforehand.
                workbook.Save(tempFilePath, saveOptions);
                // The number is the count before adding plus one, padded to three digits. The
                // second file gets 002 after FileName, and a thousandth would keep all four
                // digits. These names become the zip entry names.
                tempFiles.Add(new TempFileInfo() { TempFilePath = tempFilePath, OriginalFileName = builderOption.FileName + $"{(tempFiles.Count + 1).ToString().PadLeft(3, '0')}.{fileName}", MIME = MimeTypes.GetMimeType(tempFilePath) });


                log(LogLevel.Information, $"第{saveCount}个文件创建结束，耗时{stopwatch.Elapsed}，{tempFilePath}");

            } while (!exportExcelBuildInfo.IsBreak && exportExcelBuildInfo.NextFile);


            // The loop can end having opened a file that then received no rows. The check needs
            // more than one file, so an export with no rows at all still returns its single file.
            if (tempFiles.Count > 1 && !exportExcelBuildInfo.NewFileHasLine)// 超过1个文件，且最后一个文件是空文件
            {
                var emptyFile = tempFiles[tempFiles.Count - 1];
                File.Delete(emptyFile.TempFilePath);

                tempFiles.Remove(emptyFile);

                log(LogLevel.Information, $"最后一个文件是空文件被移除，" + emptyFile.TempFilePath);
            }

            string needCloudFilePath;
            string mime;
            string exportExt;
            // Two or more files are zipped; otherwise the single temp file's path, MIME type and
            // extension are used directly.
            if (tempFiles.Count > 1)
            {
                stopwatch.Restart();
                log(LogLevel.Information, $"开始创建zip压缩包");

                string zipFileName = CompressFiles(tempFiles);
                mime = MimeTypes.GetMimeType(zipFileName);
                exportExt = ".zip";

                log(LogLevel.Information, $"zip压缩包创建完成，压缩耗时{stopwatch.Elapsed}，{zipFileName}");

                needCloudFilePath = zipFileName;
            }
            else
            {
                needCloudFilePath = tempFiles[0].TempFilePath;
                mime = tempFiles[0].MIME;
                exportExt = Path.GetExtension(needCloudFilePath);
            }

            stopwatch.Restart();
            log(LogLevel.Information, "开始上传到FTP/OSS，" + needCloudFilePath);

            var cloudFilePath = _fileService.SaveAndDeleteFile(needCloudFilePath);

            // The user-facing name is FileName plus a yyyyMMddHHmmss local timestamp plus .zip or
            // the single file's extension. TempFilePath holds the path returned by the file
            // service, not the local file.
            TempFileInfo tempFileInfo = new TempFileInfo
            {

                MIME = mime,
                OriginalFileName = $"{builderOption.FileName}{DateTime.Now:yyyyMMddHHmmss}{exportExt}",
                TempFilePath = cloudFilePath,
            };

            log(LogLevel.Information, $"上传到FTP/OSS成功，上传耗时{stopwatch.Elapsed}，{cloudFilePath}");
            return tempFileInfo;
        }

        #region Save
        /// <summary>
        /// Every supported format attaches the provider so that Save streams the rows. Xlsx enables
        /// Zip64 so large packages can be written. Any other format throws inside the first loop
        /// round, before a file is saved.
        /// </summary>
        private SaveOptions BuildSaveOptions(ExcelFormat excelFormat, LightCellsDataProvider dataProvider)
        {
            if (excelFormat == ExcelFormat.Xlsx)
            {
                return new OoxmlSaveOptions(SaveFormat.Xlsx)
                {
                    LightCellsDataProvider = dataProvider,
                    RefreshChartCache = false,
                    EnableZip64 = true,
                };
            }

            if (excelFormat == ExcelFormat.Xls)
            {
                return new XlsSaveOptions()
                {
                    LightCellsDataProvider = dataProvider,
                };
            }

            if (excelFormat == ExcelFormat.Csv)
            {
                // Values are written in UTF-8 and separated by commas, quoted only where they hold a
                // comma, quote or line break.
                return new TxtSaveOptions(SaveFormat.CSV)
                {
                    LightCellsDataProvider = dataProvider,
                    ClearData = true,
                    Encoding = Encoding.UTF8,
                    QuoteType = TxtValueQuoteType.Minimum,
                    Separator = ',',
                };
            }

            throw new NotSupportedException("不支持的Excel格式");
        }
        #endregion



        #region CompressFiles
        /// <summary>
        /// The zip is written to a new random path. Its FileStream and ZipArchive are disposed
        /// before the path is returned, so the archive is complete on disk.
        /// </summary>
        private string CompressFiles(List<TempFileInfo> sourceFiles)
        {
            string zipFilePath = FileHelper.GetRandomFullFilePath(".zip");


            using (var zipStream = new FileStream(zipFilePath, FileMode.Create))
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
            {
                foreach (var tempFile in sourceFiles)
                {
                    // A missing source file is skipped with a console message, so the zip can hold
                    // fewer entries than the list.
                    if (!File.Exists(tempFile.TempFilePath))
                    {
                        Console.WriteLine($"跳过不存在的文件：{tempFile}");
                        continue;
                    }

                    var entry = archive.CreateEntry(tempFile.OriginalFileName, CompressionLevel.Optimal);

                    using (var entryStream = entry.Open())
                    using (var fileStream = FileHelper.NewFileStream_DeleteOnClose(tempFile.TempFilePath))
                    {
                        fileStream.CopyTo(entryStream);
                    }
                }
            }

            return zipFilePath;
        }
        #endregion

        #region SubSheetName
        /// <summary>
        /// Excel限制最长31个字符
        /// </summary>
        /// <param name="sheetNameEx"></param>
        /// <returns></returns>
        private string SubSheetName(string sheetNameEx)
        {
            // Null, empty and shorter-than-30 names come back unchanged. A name of 30 or more
            // characters becomes its first 20 characters plus "...", so a 35-character name turns
            // into 23 characters.
            if (string.IsNullOrEmpty(sheetNameEx) || sheetNameEx.Length < 30)
            {
                return sheetNameEx;
            }

            return sheetNameEx.Substring(0, 20) + "...";
        }
        #endregion
    }
}
