using Quantum.Framework.ImportExport.DTO.Enums;
using System;
using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.Abstractions.Export
{
    /// <summary>
    /// 建立Excel設定項目
    /// </summary>
    public class ExportExcelBuilderOption
    {
        /// <summary>
        /// Sheet名稱
        /// </summary>
        public string SheetName { get; set; }


        /// <summary>
        /// 匯出檔案名稱
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 匯出Excel 格式
        /// </summary>
        public ExcelFormat ExcelFormat { get; set; } = ExcelFormat.Xlsx;

        /// <summary>
        /// 已設定的檔案最大數量 xls max rows is 60,000; 
        /// </summary>
        private int? _excelMaxRows;

        /// <summary>
        /// 轉換方法
        /// </summary>
        public Dictionary<string, Func<string, string>> ConvertDic { get; set; }= new Dictionary<string, Func<string, string>>();

        /// <summary>
        /// 最大匯出檔案數量
        /// </summary>
        public int ExcelMaxRows
        {
            // A set value is used only when it is strictly below the cap for the current format
            // (Xls 60000, Csv/Xlsx 1000000). Otherwise the cap itself is returned, so 70000 on Xls
            // gives 60000.
            get
            {
                if (_excelMaxRows.HasValue)
                {
                    if (ExcelFormat == ExcelFormat.Xls && _excelMaxRows < 60000)
                    {
                        return _excelMaxRows.Value;
                    }
                    else if (ExcelFormat != ExcelFormat.Xls && _excelMaxRows < 1000000) //for csv/xlsx, prevent performance issue
                    {
                        return _excelMaxRows.Value;
                    }
                }

                // The cap is re-read on every get. Setting 500000 and then switching ExcelFormat
                // to Xls yields 60000. Zero or negative values are below the cap and are returned
                // unchanged.
                return ExcelFormat == ExcelFormat.Xls ? 60000 : 1000000;
            }
            set => _excelMaxRows = value;
        }


        /// <summary>
        /// 顯示時區, time data show as the time zone.
        /// </summary>
        public string ShowTimeZone { get; set; }
    }


}
