using Microsoft.Extensions.Logging;
using Quantum.Framework.ImportExport.Abstractions.Export;
using Quantum.Framework.ImportExport.DTO.Import;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quantum.Framework.ImportExport.Abstractions
{
    /// <summary>
    /// Export progress status
    /// </summary>
    public enum ExportProcessStatus
    {
        /// <summary>
        /// processing
        /// </summary>
        Processing,

        /// <summary>
        /// Completed
        /// </summary>
        Completed,

        /// <summary>
        /// Error
        /// </summary>
        Error
    }

    /// <summary>
    /// Import progress status
    /// </summary>
    public enum ImportProcessStatus
    {
        /// <summary>
        /// Reading excel file
        /// </summary>
        ReadingExcel,

        /// <summary>
        /// Saving
        /// </summary>
        Saving,

        /// <summary>
        /// Build error file
        /// </summary>
        BuildErrorFile,

        /// <summary>
        /// Completed
        /// </summary>
        Completed,

        /// <summary>
        /// Error
        /// </summary>
        Error
    }

    /// <summary>
    /// 匯出資料DataProvider
    /// </summary>
    public delegate ExportDataProvider<T> GetExportDataProvider<T>(ExportTask exportTask, ExportExcelBuilderOption builderOption, Aspose.Cells.Workbook workbook, ExportExcelBuildInfo<T> buildInfo, List<ExportCellInfo> exportCells) where T : class;

    /// <summary>
    /// Data saver delegate
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public delegate Task ImportDataSaverDelegate<T>(IWorkContext workContext, DataProcessingMode dataProcessingMode, List<ImportItemResult<T>> results, ImportTask task);

    /// <summary>
    /// Logger
    /// </summary>
    public delegate void Log(LogLevel logLevel, string message);
}
