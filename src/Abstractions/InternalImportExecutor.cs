/*
 * Reads an uploaded Excel workbook into objects of a caller-chosen root type T and drives one
 * import task from start to finish. ImportForTask opens the temp file, has GetDataByConfig turn
 * the configured sheets into rows and group them under root objects by key fields, then passes the
 * verified roots to a caller-supplied save delegate. Rows that fail verification or saving are
 * written to an error workbook. Progress and the final outcome go to the shared ImportTask. The
 * code-table lookup caches and the lazily resolved code services live for the lifetime of one
 * executor.
 */
using Aspose.Cells;
using FastMember;
using Microsoft.Extensions.DependencyInjection;
using Quantum;
using Quantum.Framework;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.ImportExport.DTO.Import;
using Quantum.Framework.WebApp;
using Quantum.Framework.WebApp.FileEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Quantum.Framework.ImportExport.Abstractions
{
    /// <summary>
    /// Used once per import: it holds the task, the error-workbook builder and a cache of code
    /// tables filled while cells are converted.
    /// </summary>
    internal class InternalImportExecutor
    {
        private readonly IWorkContext _workContext;
        private readonly IFileService _fileService;
        private readonly IBusinessExceptionFactory _businessExceptionFactory;
        private readonly ImportTask _importTask;
        private readonly ImportExcelBuilder _excelBuilder;
        /// <summary>
        /// Not set in the constructor; the ConfigSysCodeService and WmsSysCodeService properties
        /// resolve these on first use, so an import that needs no code translation never needs
        /// either service registered.
        /// </summary>
        private IConfigSysCodeService _configSysCodeService;
        private IWmsSysCodeService _wmsSysCodeService;
        /// <summary>
        /// Caches code-table entries by dictionary code for each source, so each table is fetched
        /// at most once per executor.
        /// </summary>
        private readonly CodeDetails _codeDetails = new CodeDetails();

        public InternalImportExecutor
        (
            IWorkContext workContext,
            IExcelTemplateGetter templateGetter,
            IFileService fileService,
            IBusinessExceptionFactory businessExceptionFactory,
            ImportTask importTask,
            ImportExcelBuilder excelBuilder
        )
        {
            _workContext = workContext;
            _fileService = fileService;
            _businessExceptionFactory = businessExceptionFactory;
            _importTask = importTask;
            _excelBuilder = excelBuilder;
        }

        /// <summary>
        /// The task is disposed in finally whatever the outcome, so an executor and its ImportTask
        /// serve only one call.
        /// </summary>
        public async Task ImportForTask<T>(string taskId, TempFileInfo tempFileInfo, UdfImportConfigDTO config, ImportDataSaverDelegate<T> saveDataFunc)
              where T : class, new()
        {
            // Marks the task as started before the file is opened, so failures while reading are
            // also reported through SetError on this task.
            await _importTask.BeginTask(taskId);

            // The stream is created outside the try so that finally can dispose it; if opening
            // fails, the exception leaves this method before the task is given an error or
            // disposed.
            var stm = tempFileInfo.TempFilePath.NewFileStream_DeleteOnClose();
            try
            {
                using var workbook = new Workbook(stm);
                var dataList = GetDataByConfig<T>(config, workbook);
                // The progress total is the number of root results, including rows already
                // unverified for lacking a main record, not the number of sheet rows.
                await _importTask.BeginDataProgress(dataList.Count);

                // Unverified items come only from GetDataByConfig's orphan-detail check; they
                // never reach the save delegate.
                var errorList = dataList.Where(x => !x.IsVerified).ToList();
                var rootList = dataList.Where(x => x.IsVerified).ToList();
                // The rejected items count as processed at once; the delegate is handed the task
                // so it can advance progress for the rows it saves.
                _importTask.Increment(errorList.Count);
                // Partial-import and existing-data handling are only read from the config here;
                // applying them is left to the delegate.
                var processMode = new DataProcessingMode()
                {
                    AllowPartialImport = config.MetaImportConfig.ALLOW_PARTIAL_IMPORT,
                    DataExistsProcessingMode = config.MetaImportConfig.DATA_EXISTS_PROCESSING_MODE,
                };
                // The delegate reports each outcome through IsSuccess on the items in rootList,
                // and that flag is read straight after this call.
                await saveDataFunc(_workContext, processMode, rootList, _importTask);

                var saveErrors = rootList.Where(x => !x.IsSuccess).ToList();
                var successCount = rootList.Where(x => x.IsSuccess).Count();
                // Save failures are appended after the parse failures, so the error workbook lists
                // orphan rows first.
                errorList.AddRange(saveErrors);
                // A single failed item is enough to mark the whole task as not completed, even
                // when other rows were saved.
                if (errorList.Count > 0)
                {
                    await _importTask.SetBuildErrorFile(errorList.Count, successCount);
                    var tempFileResult = _excelBuilder.CreateErrorExcel(config, errorList);
                    // The generated temp file is handed to the file service, and the path it
                    // returns is the one stored on the task.
                    var filePath = _fileService.SaveAndDeleteFile(tempFileResult.TempFilePath);
                    var errorFileInfo = new TempFileInfo
                    {
                        MIME = tempFileResult.MIME,
                        OriginalFileName = tempFileResult.OriginalFileName,
                        TempFilePath = filePath,
                    };
                    await _importTask.SetCompleted(false, errorFileInfo);
                }
                else
                {
                    // On full success only the count is stored; no error file exists, so null is
                    // passed.
                    await _importTask.SetSucceededCount(successCount);
                    await _importTask.SetCompleted(true, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including business exceptions for missing sheets, empty required
                // cells or bad values, ends the task with an error and no partial results are
                // saved.
                await _importTask.SetError(ex);
            }
            finally
            {
                ((IDisposable)_importTask).Dispose();
                stm.Dispose();
            }
        }

        /// <summary>
        /// Builds one list of row objects per sheet model, then groups them. Every main-sheet row
        /// with a new key becomes a root T, and rows from the other sheets are attached to the root
        /// with the same key. Detail rows with no matching root become unverified results at the
        /// front of the returned list.
        /// </summary>
        private List<ImportItemResult<T>> GetDataByConfig<T>(UdfImportConfigDTO config, Workbook workbook)
              where T : class, new()
        {
            var rootType = typeof(T);
            var dataList = new Dictionary<string, IList>();
            // Key fields are what connect detail rows to their main row, so a template without any
            // is rejected.
            var keyFields = config.MetaImportFields.Where(x => x.IS_KEY_FIELD == true).OrderBy(x => x.SORT_ID).ToList();
            if (keyFields.Count == 0)
            {
                throw _businessExceptionFactory.NewBusinessException("未设置关键字段,请修改模板");
            }
            // All key fields must belong to one sheet model, because that model is treated as the
            // main sheet when roots are built.
            if (keyFields.GroupBy(x => x.SHEET_MODEL).Count() > 1)
            {
                throw _businessExceptionFactory.NewBusinessException("关键字段只能设置在主单的字段上");
            }

            var mainSheetKeyField = keyFields.First();
            var allSheetModels = config.MetaImportFields.GroupBy(x => x.SHEET_MODEL).Select(x => x.Key).ToList();

            var isSingleSheetData = false;
            var modelPropertyInfos = new Dictionary<string, PropertyInfo>();
            // Each sheet model name must be a property of T, and that property receives the rows
            // of that sheet.
            foreach (var sheetModel in allSheetModels)
            {
                var modelPropertyInfo = rootType.GetProperty(sheetModel);
                if (modelPropertyInfo == null)
                {
                    // Exception: with exactly one sheet model and no such property, the rows are T
                    // objects themselves. The loop stops, so modelPropertyInfos stays empty, which
                    // is fine because only the main list exists later.
                    if (allSheetModels.Count == 1)
                    {
                        isSingleSheetData = true;
                        break;
                    }
                    throw _businessExceptionFactory.NewBusinessException($"类{rootType.Name}中不存在{sheetModel}属性,请检测初始化的模板");
                }
                modelPropertyInfos.Add(sheetModel, modelPropertyInfo);
            }

            var sheetModelInfoList = _excelBuilder.GetSheetModelInfoList<T>(config);
            // Merged mode reads a main and a detail record from every row of one sheet; otherwise
            // each sheet model is read from its own sheet.
            if (config.MetaImportConfig.IS_MERGE_SHEET)
            {
                var sheet = workbook.Worksheets[mainSheetKeyField.SHEET_NAME];
                if (sheet == null)
                {
                    throw _businessExceptionFactory.NewBusinessException($"工作表[{mainSheetKeyField.SHEET_NAME}]不存在");
                }

                // The configured positions are 1-based and Aspose cell indexes are 0-based. For
                // example, TITLE_LINE 1, DATA_START_COLUMN 1 and DATA_START_LINE 2 become 0, 0 and
                // 1.
                var titleLine = config.MetaImportConfig.TITLE_LINE - 1;
                var dataStartColumn = config.MetaImportConfig.DATA_START_COLUMN - 1;
                var dataStartLine = config.MetaImportConfig.DATA_START_LINE - 1;

                var maxDataColumnIdx = sheet.Cells.MaxDataColumn;
                var mainSheetInfo = sheetModelInfoList.First(x => x.IsMainSheet);
                var mainItemType = mainSheetInfo.SheetItemPropertyType;
                // When the sheet property is not a list, rows are still gathered into a List of
                // the item type, and only one of them is kept later.
                var mainType = mainSheetInfo.IsList ? mainSheetInfo.SheetPropertyInfo.PropertyType : typeof(List<>).MakeGenericType(mainItemType);
                var mainFieldInfos = new List<FieldInfoTemp>();
                // Merged mode uses only the first non-main sheet model info; First throws if the
                // config has no detail model.
                var detailSheetInfo = sheetModelInfoList.First(x => !x.IsMainSheet);
                var detailItemType = detailSheetInfo.SheetItemPropertyType;
                var detailType = detailSheetInfo.IsList ? detailSheetInfo.SheetPropertyInfo.PropertyType : typeof(List<>).MakeGenericType(detailItemType);
                var detailFieldInfos = new List<FieldInfoTemp>();
                // Matches header text to each model's display names. A column may match both a
                // main and a detail field, and then its value is written to both objects.
                for (var cIdx = dataStartColumn; cIdx <= maxDataColumnIdx; cIdx++)
                {
                    // The header scan stops at the first blank title, so columns after a gap are
                    // ignored even if they have titles.
                    var cName = sheet.Cells[titleLine, cIdx].StringValue.Trim();
                    if (string.IsNullOrWhiteSpace(cName))//如果空就停止扫描
                    {
                        break;
                    }
                    var mainField = mainSheetInfo.Fields.FirstOrDefault(x => x.DISPLAY_NAME == cName);
                    if (mainField != null)
                    {
                        // The column index is stored on the shared field info object, and the row
                        // loop below uses it to find each field's column.
                        mainField.ColumnIndex = cIdx;
                        mainFieldInfos.Add(mainField);
                    }

                    var detailField = detailSheetInfo.Fields.FirstOrDefault(x => x.DISPLAY_NAME == cName);
                    if (detailField != null)
                    {
                        detailField.ColumnIndex = cIdx;
                        detailFieldInfos.Add(detailField);
                    }
                }

                var masterList = mainType.CreateInstanceWithCachedExpression() as IList;
                var detailList = detailType.CreateInstanceWithCachedExpression() as IList;

                // Every row up to MaxDataRow yields one main and one detail object, blank rows
                // included; objects for blank rows keep default values apart from any column
                // defaults.
                for (var ridx = dataStartLine; ridx <= sheet.Cells.MaxDataRow; ridx++)
                {
                    var mainItem = mainItemType.CreateInstanceWithCachedExpression();
                    var mainItemAccessor = ObjectAccessor.Create(mainItem);
                    var detailItem = detailItemType.CreateInstanceWithCachedExpression();
                    var detailItemAccessor = ObjectAccessor.Create(detailItem);
                    for (var cIdx = dataStartColumn; cIdx <= maxDataColumnIdx; cIdx++)
                    {
                        var mainField = mainFieldInfos.FirstOrDefault(x => x.ColumnIndex == cIdx);
                        var detailField = detailFieldInfos.FirstOrDefault(x => x.ColumnIndex == cIdx);
                        if (mainField != null || detailField != null)
                        {
                            // idx is the 1-based row number as the user sees it in Excel, so the
                            // 0-based ridx 1 is reported as row 2.
                            var errCellInfo = (sheetName: mainSheetKeyField.SHEET_NAME, idx: ridx + 1, column: mainField?.DISPLAY_NAME ?? detailField.DISPLAY_NAME);
                            var cellValue = sheet.Cells[ridx, cIdx].StringValue.Trim();
                            // A blank cell is an error if either matching field is required,
                            // before any default is tried.
                            if (string.IsNullOrWhiteSpace(cellValue) &&
                                ((mainField != null && mainField.Field.IS_REQUIRED == true) || (detailField != null && detailField.Field.IS_REQUIRED == true)))
                            {
                                throw _businessExceptionFactory.NewBusinessException($"工作表{errCellInfo.sheetName}第{errCellInfo.idx}行{errCellInfo.column}字段的值不能为空");
                            }
                            // For a column matched by both models, the main field's default wins
                            // over the detail field's.
                            if (string.IsNullOrWhiteSpace(cellValue))
                            {
                                if (mainField != null && !string.IsNullOrWhiteSpace(mainField.Field.DEFAULT_VALUE))
                                {
                                    cellValue = mainField.Field.DEFAULT_VALUE.Trim();
                                }
                                else if (detailField != null && !string.IsNullOrWhiteSpace(detailField.Field.DEFAULT_VALUE))
                                {
                                    cellValue = detailField.Field.DEFAULT_VALUE.Trim();
                                }
                            }
                            // Cells still blank after defaults are skipped, so the property keeps
                            // the value the new object was created with.
                            if (!string.IsNullOrWhiteSpace(cellValue))
                            {
                                if (mainField != null)
                                {
                                    SetCellValueToObject(mainItemAccessor, mainField, cellValue, errCellInfo);
                                }

                                if (detailField != null)
                                {
                                    SetCellValueToObject(detailItemAccessor, detailField, cellValue, errCellInfo);
                                }
                            }
                        }
                    }
                    masterList.Add(mainItem);
                    detailList.Add(detailItem);
                }
                dataList[mainSheetInfo.SHEET_MODEL] = masterList;
                dataList[detailSheetInfo.SHEET_MODEL] = detailList;
            }
            else
            {
                // Every configured sheet is checked before any is read, so one exception names all
                // missing sheets.
                var notExistsSheetErrs = new List<string>();
                foreach (var sheetModelInfo in sheetModelInfoList)
                {
                    if (workbook.Worksheets[sheetModelInfo.SHEET_NAME] == null)
                    {
                        notExistsSheetErrs.Add($"工作表[{sheetModelInfo.SHEET_NAME}]不存在");
                    }
                }
                if (notExistsSheetErrs.Count > 0)
                {
                    throw _businessExceptionFactory.NewBusinessException(string.Join(';', notExistsSheetErrs));
                }

                foreach (var sheetModelInfo in sheetModelInfoList)
                {
                    var sheet = workbook.Worksheets[sheetModelInfo.SHEET_NAME];
                    var titleLine = config.MetaImportConfig.TITLE_LINE - 1;
                    var dataStartColumn = config.MetaImportConfig.DATA_START_COLUMN - 1;
                    var dataStartLine = config.MetaImportConfig.DATA_START_LINE - 1;

                    var maxDataColumnIdx = sheet.Cells.MaxDataColumn;
                    var itemType = sheetModelInfo.SheetItemPropertyType;
                    var type = sheetModelInfo.IsList ? sheetModelInfo.SheetPropertyInfo.PropertyType : typeof(List<>).MakeGenericType(itemType);
                    // One slot per column from the data start column to the last used column,
                    // indexed by offset; columns with no matching title stay null.
                    var fieldInfos = new FieldInfoTemp[maxDataColumnIdx + 1 - dataStartColumn];
                    for (var cIdx = dataStartColumn; cIdx <= maxDataColumnIdx; cIdx++)
                    {
                        var cName = sheet.Cells[titleLine, cIdx].StringValue.Trim();
                        if (string.IsNullOrWhiteSpace(cName))//如果空就停止扫描
                        {
                            break;
                        }
                        var fieldInfo = sheetModelInfo.Fields.FirstOrDefault(x => x.DISPLAY_NAME == cName);
                        if (fieldInfo != null)
                        {
                            // For example, with DATA_START_COLUMN 2 (index 1), the title in index
                            // 3 fills slot 2.
                            fieldInfos[cIdx - dataStartColumn] = fieldInfo;
                        }
                    }
                    var list = type.CreateInstanceWithCachedExpression() as IList;
                    // As in merged mode, every row up to MaxDataRow produces an item, blank rows
                    // included.
                    for (var ridx = dataStartLine; ridx <= sheet.Cells.MaxDataRow; ridx++)
                    {
                        var item = itemType.CreateInstanceWithCachedExpression();
                        var itemAccessor = ObjectAccessor.Create(item);
                        for (var cIdx = dataStartColumn; cIdx <= maxDataColumnIdx; cIdx++)
                        {
                            var fInfo = fieldInfos[cIdx - dataStartColumn];
                            if (fInfo != null)
                            {
                                var errCellInfo = (sheetName: sheetModelInfo.SHEET_NAME, idx: ridx + 1, column: fInfo.DISPLAY_NAME);
                                var cellValue = sheet.Cells[ridx, cIdx].StringValue.Trim();
                                if (fInfo.Field.IS_REQUIRED == true && string.IsNullOrWhiteSpace(cellValue))
                                {
                                    throw _businessExceptionFactory.NewBusinessException($"工作表{errCellInfo.sheetName}第{errCellInfo.idx}行{errCellInfo.column}字段的值不能为空");
                                }
                                // Unlike merged mode, a required field with a blank cell throws
                                // before its default is looked at, so defaults only apply to
                                // optional fields.
                                if (string.IsNullOrWhiteSpace(cellValue) && !string.IsNullOrWhiteSpace(fInfo.Field.DEFAULT_VALUE))
                                {
                                    cellValue = fInfo.Field.DEFAULT_VALUE.Trim();
                                }
                                if (!string.IsNullOrWhiteSpace(cellValue))
                                {
                                    SetCellValueToObject(itemAccessor, fInfo, cellValue, errCellInfo);
                                }
                            }
                        }
                        list.Add(item);
                    }
                    dataList[sheetModelInfo.SHEET_MODEL] = list;
                }

            }

            // Maps each distinct key to its root object in insertion order; the first main row
            // with a given key wins, and later main rows with the same key are dropped.
            var rootidxs = new OrderedDictionary();
            var rootSheetDataList = dataList[mainSheetKeyField.SHEET_MODEL];
            // Key names are sorted alphabetically instead of by SORT_ID, so main and detail rows
            // build their key tuples in the same order.
            var rootKeys = keyFields.Select(x => x.FIELD_NAME).OrderBy(x => x).ToList();
            var results = new List<ImportItemResult<T>>();
            foreach (var item in rootSheetDataList)
            {
                var key = GetKeyObj(item, rootKeys);
                if (!rootidxs.Contains(key))
                {
                    T rootItem;
                    // In single-sheet mode the row object already is the root; otherwise a new T
                    // is created and the row is set on its main sheet property.
                    if (isSingleSheetData)
                    {
                        rootItem = (T)item;
                    }
                    else
                    {
                        rootItem = new T();
                        var accessor = ObjectAccessor.Create(rootItem);
                        accessor[mainSheetKeyField.SHEET_MODEL] = item;
                    }
                    rootidxs.Add(key, rootItem);
                    var importItem = new ImportItemResult<T>(rootItem);
                    results.Add(importItem);
                }
            }

            var errItemResults = new List<ImportItemResult<T>>();
            // Attaches non-main rows to roots; the main list was handled above and is skipped.
            foreach (var sheetModelData in dataList)
            {
                if (sheetModelData.Key == mainSheetKeyField.SHEET_MODEL)
                {
                    continue;
                }
                var sheetModelPropertyInfo = modelPropertyInfos[sheetModelData.Key];
                var isList = sheetModelPropertyInfo.PropertyType.IsList();
                foreach (var item in sheetModelData.Value)
                {
                    // Detail rows must carry the same key field names as the main model, because
                    // GetKeyObj reads them by name.
                    var mKey = GetKeyObj(item, rootKeys);
                    // OrderedDictionary returns null for an unknown key instead of throwing, which
                    // is how detail rows with no main row are found.
                    var mItem = rootidxs[mKey];
                    if (mItem == null)
                    {
                        // The new root is not added to rootidxs, so each such detail row gets its
                        // own unverified result rather than sharing one.
                        var rootItem = new T();
                        mItem = rootItem;
                        var importItem = new ImportItemResult<T>(rootItem);
                        importItem.IsVerified = false;
                        importItem.IsNullMain = true;
                        importItem.Message = C.R("无对应主数据");
                        errItemResults.Add(importItem);
                    }
                    var rootAccessor = ObjectAccessor.Create(mItem);
                    var value = rootAccessor[sheetModelData.Key];
                    // The property is filled on the first row only: a list property gets a new
                    // list, and a single-object property takes the row itself.
                    if (value == null)
                    {
                        if (isList)
                        {
                            value = sheetModelPropertyInfo.PropertyType.CreateInstanceWithCachedExpression();
                            rootAccessor[sheetModelData.Key] = value;
                        }
                        else
                        {
                            // For a non-list property later rows with the same key are ignored, so
                            // the first matching detail row is kept.
                            rootAccessor[sheetModelData.Key] = item;
                        }
                    }
                    if (isList)
                    {
                        (value as IList).Add(item);
                    }
                }
            }
            // Orphan-detail results go first, ahead of the roots in main-sheet order.
            results.InsertRange(0, errItemResults);
            return results;
        }

        /// <summary>
        /// Resolved from the work context's service provider on first use; a missing registration
        /// throws only when a privatesyscode or publicsyscode field actually needs translating.
        /// </summary>
        private IConfigSysCodeService ConfigSysCodeService
        {
            get
            {
                if (_configSysCodeService == null)
                {
                    _configSysCodeService = _workContext.ServiceProvider.GetService<IConfigSysCodeService>();
                    if (_configSysCodeService == null)
                    {
                        throw new Exception("未实现IConfigSysCodeService接口");
                    }
                }
                return _configSysCodeService;
            }
        }
        /// <summary>
        /// Same lazy pattern as ConfigSysCodeService, used only for the wmssyscode source.
        /// </summary>
        private IWmsSysCodeService WmsSysCodeService
        {
            get
            {
                if (_wmsSysCodeService == null)
                {
                    _wmsSysCodeService = _workContext.ServiceProvider.GetService<IWmsSysCodeService>();
                    if (_wmsSysCodeService == null)
                    {
                        throw new Exception("未实现IWmsSysCodeService接口");
                    }
                }
                return _wmsSysCodeService;
            }
        }

        /// <summary>
        /// Converts one cell's text and writes it to the named property of a row object. A display
        /// name from a code table is first replaced by its code, then the text is converted to the
        /// property's type.
        /// </summary>
        private void SetCellValueToObject(
            ObjectAccessor objectAccessor,
            FieldInfoTemp field,
            string cellValue,
            (string sheetName, int idx, string column) errCellInfo)
        {
            // Translation only happens when the field has both a dictionary code and a source; all
            // other fields go straight to type conversion.
            if (!string.IsNullOrWhiteSpace(cellValue) && !string.IsNullOrWhiteSpace(field.Field.DIC_CODE) && !string.IsNullOrWhiteSpace(field.Field.DIC_SOURCE))
            {
                // An unrecognised source leaves this empty list in place, so nothing matches and
                // the cell text stays unchanged.
                var syscodeDetails = new List<SysCodeDetail>();
                switch (field.Field.DIC_SOURCE)
                {
                    case "privatesyscode":
                        // The cache is filled after a miss; the per-source dictionaries keep
                        // entries for the same code apart.
                        if (!_codeDetails.PrivateCodeDetail.TryGetValue(field.Field.DIC_CODE, out syscodeDetails))
                        {
                            syscodeDetails = ConfigSysCodeService.GetPrivateCodeDetail(field.Field.DIC_CODE);
                            _codeDetails.PrivateCodeDetail.Add(field.Field.DIC_CODE, syscodeDetails);
                        }
                        break;
                    case "publicsyscode":
                        if (!_codeDetails.PublicCodeDetail.TryGetValue(field.Field.DIC_CODE, out syscodeDetails))
                        {
                            syscodeDetails = ConfigSysCodeService.GetPublicCodeDetail(field.Field.DIC_CODE);
                            _codeDetails.PublicCodeDetail.Add(field.Field.DIC_CODE, syscodeDetails);
                        }
                        break;
                    case "wmssyscode":
                        if (!_codeDetails.WmsCodeDetail.TryGetValue(field.Field.DIC_CODE, out syscodeDetails))
                        {
                            syscodeDetails = WmsSysCodeService.GetWmsCodeDetail(field.Field.DIC_CODE);
                            _codeDetails.WmsCodeDetail.Add(field.Field.DIC_CODE, syscodeDetails);
                        }
                        break;
                 }
                // The match on CodeName is exact on the trimmed text; when nothing matches, the
                // raw cell text is kept and passed on to conversion.
                var val = syscodeDetails.FirstOrDefault(x => x.CodeName == cellValue)?.CodeId;
                if (!string.IsNullOrWhiteSpace(val))
                {
                    cellValue = val;
                }
            }
            // For a generic property type such as int?, conversion targets the underlying type.
            // For example, "12" with an int? property becomes the int 12.
            var innerType = field.FieldPropertyInfo.PropertyType.IsGenericType ?
                         Nullable.GetUnderlyingType(field.FieldPropertyInfo.PropertyType)
                         : field.FieldPropertyInfo.PropertyType;

            try
            {
                // Convert.ChangeType uses the current culture for formatted types such as dates
                // and decimals.
                var val = Convert.ChangeType(cellValue, innerType);
                objectAccessor[field.Field.FIELD_NAME] = val;
            }
            catch (FormatException ex)
            {
                throw _businessExceptionFactory.NewBusinessException($"工作表{errCellInfo.sheetName}第{errCellInfo.idx}行{errCellInfo.column}字段的值{cellValue}不能转换为{innerType.Name}", ex);
            }
        }

        /// <summary>
        /// Builds a key with value equality from up to eight properties. One name gives the raw
        /// value, and two to eight give a value tuple, so equal field values give equal keys for
        /// OrderedDictionary lookups.
        /// </summary>
        private object GetKeyObj(object itemObj, List<string> keyNames)
        {
            var accessor = ObjectAccessor.Create(itemObj);
            object key = null;
            switch (keyNames.Count)
            {
                case 1:
                    key = accessor[keyNames[0]];
                    break;
                case 2:
                    // For example, names ["Code", "Owner"] with values "A1" and "W1" give ("A1",
                    // "W1"), which equals the key built from any other row with the same two
                    // values.
                    key = (accessor[keyNames[0]], accessor[keyNames[1]]);
                    break;
                case 3:
                    key = (accessor[keyNames[0]], accessor[keyNames[1]], accessor[keyNames[2]]);
                    break;
                case 4:
                    key = (accessor[keyNames[0]], accessor[keyNames[1]], accessor[keyNames[2]], accessor[keyNames[3]]);
                    break;
                case 5:
                    key = (accessor[keyNames[0]], accessor[keyNames[1]], accessor[keyNames[2]], accessor[keyNames[3]], accessor[keyNames[4]]);
                    break;
                case 6:
                    key = (accessor[keyNames[0]], accessor[keyNames[1]], accessor[keyNames[2]], accessor[keyNames[3]], accessor[keyNames[4]], accessor[keyNames[5]]);
                    break;
                case 7:
                    key = (accessor[keyNames[0]], accessor[keyNames[1]], accessor[keyNames[2]], accessor[keyNames[3]], accessor[keyNames[4]], accessor[keyNames[5]], accessor[keyNames[6]]);
                    break;
                case 8:
                    key = (accessor[keyNames[0]], accessor[keyNames[1]], accessor[keyNames[2]], accessor[keyNames[3]], accessor[keyNames[4]], accessor[keyNames[5]], accessor[keyNames[6]], accessor[keyNames[7]]);
                    break;
                // Templates with more than eight key fields fail here, during grouping after every
                // sheet has been read.
                default:
                    throw _businessExceptionFactory.NewBusinessException($"构建{keyNames.Count}个Key未实现");
            }

            return key;
        }
    }
}
