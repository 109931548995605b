/*
 * Generates Excel import templates and error-report workbooks from an import configuration, using
 * Aspose.Cells. BuildImportTemplate loads and checks a configuration, and BuildTemplateWorkbook
 * lays out one worksheet per sheet sequence number, with styled header cells and a hidden sheet
 * that holds the configuration id and merge flag. CreateErrorExcel builds the same template, then
 * SetErrorDataToExcel writes the failed rows into it. GetSheetModelInfoList maps each sheet to a
 * property of the row type T. Both entry points save to a temporary path chosen by GetTempExcel.
 */
using Aspose.Cells;
using FastMember;
using Force.DeepCloner;
using MimeKit;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.ImportExport.DTO;
using Quantum.Framework.ImportExport.DTO.Enums;
using Quantum.Framework.ImportExport.DTO.Import;
using Quantum.Framework.WebApp.FileEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Quantum.Framework.ImportExport.Abstractions
{
    public class ImportExcelBuilder
    {
        /// <summary>
        /// Used both as the name of the hidden worksheet and as the label in its first cell.
        /// </summary>
        public const string TemplateGuid = "TemplateGuid";
        private readonly IExcelTemplateGetter _templateGetter;
        private readonly IBusinessExceptionFactory _businessExceptionFactory;

        public ImportExcelBuilder(IExcelTemplateGetter templateGetter, IFileService fileService, IBusinessExceptionFactory businessExceptionFactory)
        {
            _templateGetter = templateGetter;
            _businessExceptionFactory = businessExceptionFactory;
        }

        /// <summary>
        /// Builds the template for one configuration and returns its temporary path, the download
        /// name and the MIME type. A missing or inactive configuration raises a business exception
        /// before any file is created.
        /// </summary>
        public async Task<TempFileInfo> BuildImportTemplate(string configId)
        {
            var config = await _templateGetter.GetImportConfigAsync(configId);
            if (config == null)
            {
                throw _businessExceptionFactory.NewBusinessException($"导入模板Id{configId}不存在");
            }
            if (!config.MetaImportConfig.IS_ACTIVE)
            {
                throw _businessExceptionFactory.NewBusinessException($"导入模板{config.MetaImportConfig.TEMPLATE_NAME}未启用");
            }
            // The extension from GetTempExcel is used twice: it names the temporary file, so the
            // MIME lookup below follows the chosen format, and it forms the download name, for
            // example TEMPLATE_NAME "Orders" with Xls gives "Orders.xls".
            var(saveFormat, format, tempFilePath) = GetTempExcel(config.MetaImportConfig.EXCEL_FORMAT);

            using (var workbook = new Workbook())
            {
                BuildTemplateWorkbook(config, workbook);
                workbook.Save(tempFilePath, saveFormat);
            }

            return new TempFileInfo()
            {
                TempFilePath = tempFilePath,
                OriginalFileName = config.MetaImportConfig.TEMPLATE_NAME + "." + format,
                MIME = MimeTypes.GetMimeType(tempFilePath)
            };
        }

        /// <summary>
        /// Replaces every worksheet in the workbook with one sheet per SHEET_SEQ_NO and adds a
        /// hidden TemplateGuid sheet at the end. Throws if no field is marked as a key field,
        /// because the sheet holding the first key field (by SORT_ID) decides which sheet is the
        /// main one.
        /// </summary>
        private void BuildTemplateWorkbook(UdfImportConfigDTO config, Workbook workbook)
        {
            var keyFields = config.MetaImportFields.Where(x => x.IS_KEY_FIELD).OrderBy(x => x.SORT_ID).ToList();
            if (keyFields.Count == 0)
            {
                throw _businessExceptionFactory.NewBusinessException("未设置关键字段,请修改模板");
            }
            var firstKeyField = keyFields.First();
            // A SortedDictionary enumerates by SHEET_SEQ_NO, so the sheets are created in
            // ascending sequence order whatever the order of the fields.
            var keyDict = new SortedDictionary<int, List<MetaImportFieldDTO>>();
            foreach (var item in config.MetaImportFields)
            {
                if (!keyDict.TryGetValue(item.SHEET_SEQ_NO, out var value))
                {
                    value = new List<MetaImportFieldDTO>();
                    keyDict.Add(item.SHEET_SEQ_NO, value);
                    // Only when a sheet is first seen: if it is not the main sheet, deep clones of
                    // all key fields, retargeted to this sheet, go in ahead of its own fields.
                    // Each detail sheet therefore starts with the key columns that link its rows
                    // to the main sheet.
                    if (item.SHEET_MODEL != firstKeyField.SHEET_MODEL)
                    {
                        IEnumerable<MetaImportFieldDTO> keyFieldSheets = keyFields.Select(x =>
                        {
                            // Cloning keeps the shared key field objects unchanged, since their
                            // sheet properties are overwritten here.
                            var newItem = x.DeepClone();
                            newItem.SHEET_MODEL = item.SHEET_MODEL;
                            newItem.SHEET_NAME = item.SHEET_NAME;
                            newItem.SHEET_SEQ_NO = item.SHEET_SEQ_NO;
                            return newItem;
                        });
                        value.AddRange(keyFieldSheets);
                    }
                }
                value.Add(item);
            }
            // Clearing first removes the default sheet a new Workbook contains, so the sheet for
            // the lowest sequence number ends up at index 0.
            workbook.Worksheets.Clear();
            foreach (var sheetItem in keyDict)
            {
                // TITLE_LINE and DATA_START_COLUMN are 1-based in the configuration, while Aspose
                // cell indexes are 0-based, so TITLE_LINE 1 means row index 0.
                int titleLine = config.MetaImportConfig.TITLE_LINE - 1;
                var fieldDTO = sheetItem.Value.FirstOrDefault();
                // The sheet takes its name from its first field, which on a detail sheet is a
                // cloned key field that carries this sheet's name.
                var sheet = workbook.Worksheets.Add(fieldDTO.SHEET_NAME);

                var styleFactory = new CellsFactory();

                var headerStyle = styleFactory.CreateStyle();
                headerStyle.Custom = "@";
                sheet.Cells.ApplyStyle(headerStyle, new StyleFlag()
                {
                    All = true,
                    NumberFormat = false
                });
                var headerFieldStyle = styleFactory.CreateStyle();
                headerFieldStyle.ForegroundColor = Color.LightGreen;
                headerFieldStyle.Pattern = BackgroundType.Solid;
                headerFieldStyle.VerticalAlignment = TextAlignmentType.Center;
                headerFieldStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                headerFieldStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                headerFieldStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                headerFieldStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                // Required columns differ from the others only by a red font on top of the green
                // header style.
                var requiredStyle = styleFactory.CreateStyle();
                requiredStyle.Copy(headerFieldStyle);
                requiredStyle.Font.Color = Color.Red;
                sheet.Cells.SetRowHeight(titleLine, 20);
                int index = config.MetaImportConfig.DATA_START_COLUMN - 1;
                // Fields with IS_IMPORT false get no column, and the remaining ones fill
                // consecutive columns in list order: cloned key fields first, then the sheet's
                // fields in configuration order.
                foreach (var item in sheetItem.Value.Where(x => x.IS_IMPORT).ToList())
                {
                    var cell = sheet.Cells[titleLine, index];
                    cell.PutValue(item.DISPLAY_NAME);
                    if (item.IS_REQUIRED)
                    {
                        cell.SetStyle(requiredStyle);
                    }
                    else
                    {
                        cell.SetStyle(headerFieldStyle);
                    }

                    // Width is twice the length of the display name, capped at 255, so a
                    // 6-character name gives width 12.
                    sheet.Cells.SetColumnWidth(index, item.DISPLAY_NAME.Length * 2 > 255 ? 255 : item.DISPLAY_NAME.Length * 2);

                    if (!string.IsNullOrWhiteSpace(item.COLUMN_COMMENT))
                    {
                        int commentIndex = sheet.Comments.Add(titleLine, index);
                        sheet.Comments[commentIndex].Note = item.COLUMN_COMMENT;
                    }
                    var markers = new List<string>(2);
                    if (item.IS_KEY_FIELD)
                    {
                        markers.Add("关键字段");
                    }
                    if (item.IS_REQUIRED)
                    {
                        markers.Add("必填");
                    }
                    if (markers.Count > 0)
                    {
                        // The row right under the title gets markers such as "(关键字段,必填)" for a key
                        // field that is also required. The error export clears this row when it is
                        // the data start line.
                        sheet.Cells[titleLine + 1, index].PutValue($"({string.Join(',', markers)})");
                    }
                    index++;
                }
            }

            // The hidden sheet stores the configuration id in A2 and the merge flag in B2, under
            // labels in A1 and B1.
            var templateKeySheet = workbook.Worksheets.Add(TemplateGuid);
            templateKeySheet.Cells[0, 0].PutValue(TemplateGuid);
            templateKeySheet.Cells[1, 0].PutValue(config.MetaImportConfig.UDF_IMPORT_ID);
            templateKeySheet.Cells[0, 1].PutValue("IS_MERGE_SHEET");
            templateKeySheet.Cells[1, 1].PutValue(config.MetaImportConfig.IS_MERGE_SHEET);
            templateKeySheet.VisibilityType = VisibilityType.Hidden;
            templateKeySheet.Cells.SetColumnWidth(0, 32);
            // Index 0 is the first data sheet because the hidden sheet was added last, so the file
            // opens on a visible sheet.
            workbook.Worksheets.ActiveSheetIndex = 0;
        }

        /// <summary>
        /// Produces a template workbook that holds the failed rows. The download name adds
        /// "ErrorData" and a local timestamp, for example "OrdersErrorData2024-01-31_142500.xlsx"
        /// in that layout.
        /// </summary>
        internal TempFileInfo CreateErrorExcel<T>(UdfImportConfigDTO config, List<ImportItemResult<T>> errorList)
        {
            var (saveFormat, format, tempFilePath) = GetTempExcel(config.MetaImportConfig.EXCEL_FORMAT);
            using (var workbook = new Workbook())
            {
                BuildTemplateWorkbook(config, workbook);
                SetErrorDataToExcel(config, errorList, workbook);
                workbook.Save(tempFilePath, saveFormat);
            }

            return new TempFileInfo()
            {
                TempFilePath = tempFilePath,
                OriginalFileName = $"{config.MetaImportConfig.TEMPLATE_NAME}ErrorData{DateTime.Now:yyyy-MM-dd_HHmmss}.{format}",
                MIME = MimeTypes.GetMimeType(tempFilePath)
            };
        }

        /// <summary>
        /// With no results the template is saved unchanged. Otherwise rows are written from the
        /// data start line down, and each SheetModelInfoTemp keeps its own CurrentRowIndex that
        /// advances across all error items.
        /// </summary>
        private void SetErrorDataToExcel<T>(UdfImportConfigDTO config, List<ImportItemResult<T>> importItemResults, Workbook workbook)
        {
            if (importItemResults.Count == 0)
            {
                return;
            }
            var sheetModelInfoList = GetSheetModelInfoList<T>(config);
            foreach (var sheetItem in sheetModelInfoList)
            {
                //合并Sheet,除第一个sheet外都忽略掉
                if (config.MetaImportConfig.IS_MERGE_SHEET && !sheetItem.IsMainSheet)
                {
                    break;
                }

                Worksheet worksheet = workbook.Worksheets[sheetItem.SHEET_NAME];
                // Only the single data start row is cleared. With TITLE_LINE 1 and DATA_START_LINE
                // 2, this is row index 1, where the key or required markers were written, so error
                // rows begin there.
                worksheet.Cells.ClearContents(config.MetaImportConfig.DATA_START_LINE - 1, config.MetaImportConfig.DATA_START_COLUMN - 1, config.MetaImportConfig.DATA_START_LINE - 1, worksheet.Cells.MaxDataColumn);
            }
            foreach (var errorItem in importItemResults)
            {
                ObjectAccessor rowObjectAccessor = ObjectAccessor.Create(errorItem.Row);
                // In merge mode all output goes to the main worksheet, one row per detail item,
                // with the main object's values copied into each detail row.
                if (config.MetaImportConfig.IS_MERGE_SHEET)
                {
                    var mainSheet = sheetModelInfoList.First(x => x.IsMainSheet);
                    var itemSheet = sheetModelInfoList.First(x => !x.IsMainSheet);
                    var mainSheetObj = errorItem.IsNullMain ? null : ObjectAccessor.Create(rowObjectAccessor[mainSheet.SHEET_MODEL]);
                    var itemSheetObj = rowObjectAccessor[itemSheet.SHEET_MODEL];
                    // A single (non-list) detail object is wrapped in a one-item list, so one loop
                    // handles both shapes. A null list yields no rows, as in the unmerged branch.
                    var itemSheetObjList = (!itemSheet.IsList) ? (new List<object>() { itemSheetObj }) as IList : itemSheetObj as IList;

                    foreach (var item in itemSheetObjList ?? new List<object>())
                    {
                        if (item != null)
                        {
                            ObjectAccessor itemAccessor = ObjectAccessor.Create(item);
                            if (!errorItem.IsNullMain)
                            {
                                foreach (var field in mainSheet.Fields)
                                {
                                    // Copies each main-sheet field value onto the detail object
                                    // under the same FIELD_NAME. This changes the detail object
                                    // held in the error result, not a copy made here.
                                    itemAccessor[field.Field.FIELD_NAME] = mainSheetObj[field.Field.FIELD_NAME];
                                }
                            }

                            Worksheet worksheet = workbook.Worksheets[mainSheet.SHEET_NAME];
                            int index = config.MetaImportConfig.DATA_START_COLUMN - 1;
                            // Columns follow every imported field of the configuration in
                            // configuration order, not the per-sheet SORT_ID order used elsewhere.
                            foreach (MetaImportFieldDTO field in config.MetaImportFields.Where(x => x.IS_IMPORT))
                            {
                                object fieldValue = itemAccessor[field.FIELD_NAME];
                                worksheet.Cells[itemSheet.CurrentRowIndex, index].Value = fieldValue;
                                index++;
                            }
                            // Joins the result message and the exception message with ";" and
                            // drops null or empty parts, so "Code empty" with an exception message
                            // "timeout" gives "Code empty;timeout".
                            var messages = new List<string>() { errorItem.Message, errorItem.Ex?.Message }.Where(x => !string.IsNullOrEmpty(x));
                            var message = string.Join(";", messages);
                            // index + 1 leaves one empty column between the last field and the
                            // message.
                            worksheet.Cells[itemSheet.CurrentRowIndex, index + 1].Value = message;
                            // The row cursor used here is the detail sheet's, even though the
                            // cells are written to the main worksheet.
                            itemSheet.CurrentRowIndex++;
                        }
                    }
                }
                else
                {
                    foreach (var sheetModel in sheetModelInfoList)
                    {
                        Worksheet worksheet = workbook.Worksheets[sheetModel.SHEET_NAME];
                        // A null SheetPropertyInfo marks the single-sheet case in which T itself
                        // is the sheet model, so the whole row is written.
                        var sheetObj = sheetModel.SheetPropertyInfo == null ? errorItem.Row : rowObjectAccessor[sheetModel.SHEET_MODEL];
                        var sheetItems = !sheetModel.IsList ? (new List<object>() { sheetObj } as IList) : (sheetObj as IList);
                        if (sheetItems != null)
                        {
                            foreach (var item in sheetItems)
                            {
                                if (item != null)
                                {
                                    ObjectAccessor itemAccessor = ObjectAccessor.Create(item);
                                    int index = config.MetaImportConfig.DATA_START_COLUMN - 1;
                                    foreach (var field in sheetModel.Fields)
                                    {
                                        object fieldValue = itemAccessor[field.Field.FIELD_NAME];
                                        worksheet.Cells[sheetModel.CurrentRowIndex, index].Value = fieldValue;
                                        index++;
                                    }

                                    // The error message goes on main-sheet rows only, except when
                                    // the result has no main object; then every sheet's rows carry
                                    // it.
                                    if (sheetModel.IsMainSheet || errorItem.IsNullMain)
                                    {
                                        var messages = new List<string>() { errorItem.Message, errorItem.Ex?.Message }.Where(x => !string.IsNullOrEmpty(x));
                                        var message = string.Join(";", messages);
                                        worksheet.Cells[sheetModel.CurrentRowIndex, index + 1].Value = message;
                                    }
                                    sheetModel.CurrentRowIndex++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one SheetModelInfoTemp per SHEET_MODEL among the imported fields, with each group
        /// sorted by SORT_ID and a row cursor starting at DATA_START_LINE - 1. Non-main sheets list
        /// the key fields first, in the same order as the template columns.
        /// </summary>
        internal List<SheetModelInfoTemp> GetSheetModelInfoList<T>(UdfImportConfigDTO config)
        {
            var keyFields = config.MetaImportFields.Where(x => x.IS_KEY_FIELD).OrderBy(x => x.SORT_ID).ToList();
            if (keyFields.Count == 0)
            {
                throw _businessExceptionFactory.NewBusinessException("未设置关键字段,请修改模板");
            }
            var firstKeySheetField = keyFields.First();
            // ToDictionary keyed by SHEET_MODEL: each group's first field supplies the sheet name
            // and sequence number.
            var keyDict = config.MetaImportFields.Where(x => x.IS_IMPORT).GroupBy(x => x.SHEET_MODEL).ToDictionary(x => x.Key, x => x.OrderBy(f => f.SORT_ID).ToList());
            var type = typeof(T);
            var result = new List<SheetModelInfoTemp>();
            foreach (var sheetItem in keyDict)
            {
                var firstField = sheetItem.Value.First();
                var sheetTemp = new SheetModelInfoTemp
                {
                    CurrentRowIndex = config.MetaImportConfig.DATA_START_LINE - 1,
                    SHEET_MODEL = firstField.SHEET_MODEL,
                    SHEET_NAME = firstField.SHEET_NAME,
                    SHEET_SEQ_NO = firstField.SHEET_SEQ_NO,
                    IsMainSheet = firstKeySheetField.SHEET_MODEL == firstField.SHEET_MODEL,
                };

                var propertyInfo = type.GetProperty(firstField.SHEET_MODEL);

                // A configuration with one sheet model and no matching property on T maps that
                // sheet to T directly. In every other case T must have a public property named
                // after the SHEET_MODEL.
                if (keyDict.Count == 1 && propertyInfo == null)
                {
                    sheetTemp.SheetPropertyInfo = null;
                    sheetTemp.IsList = false;
                    sheetTemp.SheetItemPropertyType = type;
                }
                else
                {
                    sheetTemp.SheetPropertyInfo = propertyInfo;
                    sheetTemp.IsList = sheetTemp.SheetPropertyInfo.PropertyType.IsList();
                    // For a list property, the row item type is its first generic argument, so
                    // List<Line> gives Line.
                    sheetTemp.SheetItemPropertyType = sheetTemp.IsList ? sheetTemp.SheetPropertyInfo.PropertyType.GetGenericArguments()[0] : sheetTemp.SheetPropertyInfo.PropertyType;
                }

                if (!sheetTemp.IsMainSheet)//非主数据，关键字段也要添加关键字段
                {
                    sheetTemp.Fields.AddRange(keyFields.Select(fieldItem => new FieldInfoTemp()
                    {
                        DISPLAY_NAME = fieldItem.DISPLAY_NAME,
                        Field = fieldItem,
                        FieldPropertyInfo = (sheetTemp.IsList ? sheetTemp.SheetItemPropertyType : sheetTemp.SheetPropertyInfo.PropertyType).GetProperty(fieldItem.FIELD_NAME)
                    }));
                }

                foreach (var fieldItem in sheetItem.Value)
                {
                    FieldInfoTemp fieldTemp = new FieldInfoTemp()
                    {
                        DISPLAY_NAME = fieldItem.DISPLAY_NAME,
                        Field = fieldItem,
                        FieldPropertyInfo = sheetTemp.SheetItemPropertyType.GetProperty(fieldItem.FIELD_NAME)
                    };
                    sheetTemp.Fields.Add(fieldTemp);
                }

                result.Add(sheetTemp);
            }
            return result;
        }

        /// <summary>
        /// Maps the configured format to an Aspose save format and file extension. Values other
        /// than the three handled cases fall back to Xlsx.
        /// </summary>
        internal static (SaveFormat saveType, string format, string filePath) GetTempExcel(ExcelFormat excelFormat)
        {
            var saveType = SaveFormat.Xlsx;
            var format = "xlsx";
            switch (excelFormat)
            {
                case ExcelFormat.Xls:
                    saveType = SaveFormat.Excel97To2003;
                    format = "xls";
                    break;

                case ExcelFormat.Xlsx:
                    saveType = SaveFormat.Xlsx;
                    format = "xlsx";
                    break;

                case ExcelFormat.Csv:
                    saveType = SaveFormat.CSV;
                    format = "csv";
                    break;
            }
            // The random temporary path ends in the chosen extension, which callers rely on to
            // work out the MIME type.
            var filePath = FileHelper.GetRandomFullFilePath("." + format);

            return (saveType, format, filePath);
        }
    }
}
