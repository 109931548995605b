/*
 * Accepts an uploaded Excel file, validates it and saves it to a temporary location, works out
 * which import configuration it belongs to, then starts the import in the background and returns a
 * new task id at once. The configuration comes either from a hidden "TemplateGuid" sheet holding a
 * config id and merge flag, or by matching the first sheet's header row against each authorized
 * merge-sheet configuration. Configuration problems surface as business exceptions thrown before
 * any task id exists. The background work runs in its own work-context scope, and callers follow
 * it later by passing the returned id to GetImportTaskProgress.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.ImportExport.DTO.Import;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Quantum.Framework.ImportExport.Abstractions
{
    public class DataImportExecutor
    {
        private readonly IWorkContext _workContext;
        private readonly IExcelTemplateGetter _templateGetter;
        private readonly IBusinessExceptionFactory _businessExceptionFactory;
        /// <summary>
        /// Only read here, through GetImportTaskProgress, which forwards the caller's task id to
        /// it.
        /// </summary>
        private readonly ImportTask _importTask;

        /// <summary>
        /// Stores the dependencies as given, without null checks.
        /// </summary>
        public DataImportExecutor(IWorkContext workContext, IExcelTemplateGetter templateGetter, IBusinessExceptionFactory businessExceptionFactory, ImportTask importTask)
        {
            _workContext = workContext;
            _templateGetter = templateGetter;
            _businessExceptionFactory = businessExceptionFactory;
            _importTask = importTask;
        }

        /// <summary>
        /// 导入excel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="file"></param>
        /// <param name="saveDataFunc">保存数据的方法</param>
        /// <returns></returns>
        public async Task<string> ImportExcelAsync<T>(IFormFile file, ImportDataSaverDelegate<T> saveDataFunc) where T : class, new()
        {
            //保存最终证明改excel是有效的
            var tempFileInfo = await file.ValidateExcelAndSaveExcelToTempAsync();

            //也许taskId 是随机的guid对于避免表名冲突的问题有一定的帮助，对于统一格式的文件即使有重复表名的问题，度无需担心
            string taskId = Guid.NewGuid().ToString("N");
            //通过文件识别到模板

            var config = await GetConfigByExcel(tempFileInfo.TempFilePath);

            // The caller gets only taskId and never this Task. An exception rethrown inside it
            // stays on the inner task and reaches neither the request nor the process; progress
            // is read through ImportTask instead.
            Task task = new Task<Task>(async () =>
            {
                // Declared outside the try so the finally block can reach it, and left null if
                // creating the scope throws, which is why disposal uses ?.
                IWorkContextScope scope = null;
                try
                {
                    // Creates a separate scope with its own work context for the new task, so
                    // InternalImportExecutor and its dependencies are resolved from that scope's
                    // provider rather than the request's.
                    scope = QuantumContexts.Context.CreateScopeWithWorkContextForNewTask();
                    // The config was resolved before the task started, so template errors never
                    // reach this point; the caller's saver delegate is passed through unchanged.
                    await scope.WorkContext.ServiceProvider.GetRequiredService<InternalImportExecutor>().ImportForTask(taskId, tempFileInfo, config, saveDataFunc);
                }
                catch (Exception)
                {

                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the scope is released whatever the import
                    // did.
                    scope?.Dispose();
                    // Forces a full collection after every import, whatever its outcome, and the
                    // next line blocks this background thread until pending finalizers have run.
                    GC.Collect(); //强制进行GC
                    GC.WaitForPendingFinalizers();//等待GC完成
                }
            });
            // A task built with new Task is cold, so nothing runs without Start; because it is a
            // Task<Task>, the outer task finishes at the lambda's first await, not when the import
            // ends.
            task.Start();
            // Returned right after scheduling, so the import may not have started yet when the
            // caller first asks for progress.
            return taskId;
        }
        /// <summary>
        /// 获取导入配置
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private async Task<UdfImportConfigDTO> GetConfigByExcel(string filePath)
        {
            // The using block disposes the workbook on every exit, including each business
            // exception thrown below.
            using (Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(filePath))
            {
                UdfImportConfigDTO config = null;
                // Stays null when there is no TemplateGuid sheet, which skips the merge-flag check
                // at the end.
                bool? excelIsMergeSheet = null;

                var templateSheet = workbook.Worksheets["TemplateGuid"]; //获取工作表
                if (templateSheet != null)
                {
                    // Cell indexes are zero-based, so these read the second row, columns A and B.
                    string configId = templateSheet.Cells[1, 0]?.StringValue;
                    string excelMergeSheet = templateSheet.Cells[1, 1]?.StringValue;

                    // Both parts must hold: a non-blank id and a flag that is exactly true or
                    // false in any letter case, so "TRUE" passes while "yes" or an empty cell is
                    // rejected.
                    if (!string.IsNullOrWhiteSpace(configId) && ("true".Equals(excelMergeSheet, StringComparison.OrdinalIgnoreCase) || "false".Equals(excelMergeSheet, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The check above keeps Convert.ToBoolean from ever seeing text it cannot
                        // parse.
                        excelIsMergeSheet = Convert.ToBoolean(excelMergeSheet);
                    }
                    else
                    {
                        throw _businessExceptionFactory.NewBusinessException("模板不正确请重新下载");
                    }

                    //找到模板定义在数据库中的导入配置
                    config = await _templateGetter.GetImportConfigAsync(configId);
                    if (config == null)
                    {
                        throw _businessExceptionFactory.NewBusinessException($"导入模板Id{configId}不存在");
                    }
                }
                else
                {
                    //开始进行比对
                    var configs = await _templateGetter.GetAuthorizedImportConfigs();
                    // Without the hidden sheet, only the first sheet is used for matching.
                    var firstSheet = workbook.Worksheets.FirstOrDefault(); //获取工作表
                    if (firstSheet == null)
                    {
                        throw _businessExceptionFactory.NewBusinessException("Excel中缺少页签");
                    }
                    foreach (var item in configs)
                    {
                        // Only merge-sheet configurations are candidates here; any other template
                        // can be identified only through the TemplateGuid sheet.
                        if (item.MetaImportConfig.IS_MERGE_SHEET)
                        {
                            //设置合并sheet导入时，可通过对头匹配度方式找到对应的导入模板
                            //当有两个模板存在相互覆盖时以最后匹配的为准，但理论上此情况几乎不存在
                            var headerList = new System.Collections.Generic.List<string>();
                            // DATA_START_COLUMN is 1-based, so a value of 3 starts at index 2
                            // (column C); reading stops at the first blank caption or at the last
                            // data column.
                            for (int i = item.MetaImportConfig.DATA_START_COLUMN - 1; i <= firstSheet.Cells.MaxDataColumn; i++)
                            {
                                // TITLE_LINE is also 1-based, so the default of 1 reads row index
                                // 0.
                                var caption = firstSheet.Cells[item.MetaImportConfig.TITLE_LINE - 1, i].StringValue.Trim();
                                if (System.String.IsNullOrWhiteSpace(caption))
                                {
                                    break;
                                }
                                else
                                {
                                    headerList.Add(caption);
                                }
                            }
                            // Header order must equal this order: imported fields only, sorted by
                            // SORT_ID.
                            var fieldDTOs = item.MetaImportFields
                                .Where(x => x.IS_IMPORT)
                                .OrderBy(x => x.SORT_ID).ToList();
                            // Counts must be equal first, so five captions against six imported
                            // fields never match.
                            if (headerList.Count == fieldDTOs.Count)
                            {
                                bool isMatch = true;
                                for (int i = 0; i < headerList.Count; i++)
                                {
                                    // Exact, case-sensitive comparison; only the sheet caption is
                                    // trimmed, not DISPLAY_NAME.
                                    if (headerList[i] != fieldDTOs[i].DISPLAY_NAME)
                                    {
                                        isMatch = false; break;
                                    }
                                }
                                if (isMatch)
                                {
                                    config = item;
                                }
                            }
                        }
                    }
                    // Reached when no configuration matched, including when the authorized list is
                    // empty.
                    if (config == null)
                    {
                        throw _businessExceptionFactory.NewBusinessException("没有匹配到导入模板");
                    }
                }



                // Applies to configurations found by either path.
                if (!config.MetaImportConfig.IS_ACTIVE)
                {
                    throw _businessExceptionFactory.NewBusinessException($"导入模板{config.MetaImportConfig.TEMPLATE_NAME}未启用");
                }

                if (excelIsMergeSheet != null)
                {
                    // Rejects an outdated downloaded template: a sheet saying false while the
                    // stored configuration now has IS_MERGE_SHEET true fails here.
                    if (excelIsMergeSheet.Value != config.MetaImportConfig.IS_MERGE_SHEET)
                    {
                        throw _businessExceptionFactory.NewBusinessException("导入模板的合并页签属性已经发生变化，请下载最新的模板");
                    }
                }

                return config;
            }
        }


        /// <summary>
        /// Uses the id returned by ImportExcelAsync.
        /// </summary>
        public async Task<ImportTaskResult> GetImportTaskProgress(string taskId)
        {
            return await _importTask.GetImportTaskProgress(taskId);
        }
    }
}
