/*
 * Writes one field of the current record into a spreadsheet cell, choosing the written value by
 * field type and output format. It reads the record accessor and current cell description held by
 * the inherited provider. Dates and formatted decimals become preformatted text for CSV, but keep
 * their native value with a custom number format for other formats. Fields named in the builder
 * option's conversion dictionary are written as converted text.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.Abstractions.Export
{
    /// <summary>
    /// NewUIExportDataProvider
    /// </summary>
    public class NewUIExportDataProvider<T> : ExportDataProvider<T> where T : class
    {
        /// <summary>
        /// 建構式
        /// </summary>
        public NewUIExportDataProvider(
            ExportTask exportTask, 
            ExportExcelBuilderOption builderOption, 
            Workbook workbook, 
            ExportExcelBuildInfo<T> buildInfo, 
            List<ExportCellInfo> exportCells)
            : base(exportTask, builderOption, workbook, buildInfo, exportCells)
        {
        }

        /// <summary>
        /// 設定資料欄位
        /// </summary>
        protected override void SetDataCell(Cell cell, Style dataStyle)
        {
            object value = _CurrentObjectAccessor[currentCellInfo.FieldName];
            // Null values, and empty strings in string fields, are both written as an empty
            // string, so the branches below always see a non-null value.
            if (value == null || (currentCellInfo.FieldType == typeof(string) && string.IsNullOrEmpty(value as string)))
            {
                cell.PutValue(string.Empty);
            }
            else if (currentCellInfo.FieldType.IsDateTime())
            {
                DateTime valueDateTime = Convert.ToDateTime(value);

                // Style is not applied for CSV, so the date is turned into text here, using the
                // cell's format string when it is not blank and otherwise a year-first pattern
                // with seconds.
                if (_builderOption.ExcelFormat == DTO.Enums.ExcelFormat.Csv)
                {
                    string formatString = "yyyy-MM-dd HH:mm:ss";
                    if (!string.IsNullOrWhiteSpace(currentCellInfo.FormatString))
                    {
                        formatString = currentCellInfo.FormatString;
                    }
                    cell.PutValue(valueDateTime.ToString(formatString));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(currentCellInfo.FormatString))
                    {
                        dataStyle.Custom = currentCellInfo.FormatString;
                    }
                    cell.PutValue(valueDateTime);
                }
            }
            else if (currentCellInfo.FieldType.IsNumberDataType() || currentCellInfo.FieldType == typeof(string) || currentCellInfo.FieldType == typeof(char))
            {
                Func<string, string> convertHandler;

                // The lookup is keyed by field name and runs before decimal formatting, so a
                // converter wins over any format string; it receives the value's ToString() text.
                if (_builderOption.ConvertDic.TryGetValue(currentCellInfo.FieldName, out convertHandler))
                {//for text data, hard code

                    var newValue = convertHandler(value.ToString());
                    cell.PutValue(newValue);

                }
                else if (currentCellInfo.FieldType.IsDecimalDataType() && !string.IsNullOrWhiteSpace(currentCellInfo.FormatString))
                {
                    // Only decimal types with a non-blank format string reach here: CSV gets text
                    // from decimal.ToString(format), while other formats keep the number and set
                    // the style's custom format instead.
                    decimal dataValue = Convert.ToDecimal(value);
                    if (_builderOption.ExcelFormat == DTO.Enums.ExcelFormat.Csv)
                    {
                        cell.PutValue(dataValue.ToString(currentCellInfo.FormatString));
                    }
                    else
                    {
                        dataStyle.Custom = currentCellInfo.FormatString;
                        cell.PutValue(dataValue);
                    }
                }
                else
                {
                    cell.PutValue(value);
                }
            }
            else
            {
                cell.PutValue(value);
            }

            // The style goes on after the value, carrying any custom format set above; CSV skips
            // it because its formatting is already part of the text.
            if (_builderOption.ExcelFormat != DTO.Enums.ExcelFormat.Csv)
            {
                cell.SetStyle(dataStyle);
            }
        }
    }
}
