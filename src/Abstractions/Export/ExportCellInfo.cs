using Aspose.Cells;
using System;
using System.Reflection;

namespace Quantum.Framework.ImportExport.Abstractions.Export
{
    /// <summary>
    /// 匯出欄位資訊
    /// </summary>
    public class ExportCellInfo
    {
        /// <summary>
        /// 欄位名稱
        /// </summary>
        private string _fieldName;

        /// <summary>
        /// 欄位名稱
        /// </summary>
        public string FieldName
        {
            // An explicitly set name wins; otherwise the bound property's name is used. Setting it
            // back to null restores that fallback, and with no PropertyInfo either the result is
            // null.
            get => _fieldName ?? PropertyInfo?.Name;
            set => _fieldName = value;
        }

        /// <summary>
        /// 標題
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 屬性類型
        /// </summary>
        public PropertyInfo PropertyInfo { get; set; }


        /// <summary>
        /// 欄位型態
        /// </summary>
        public Type FieldType { get; set; }

        /// <summary>
        /// excel cell format
        /// <para>
        /// DataTime : "yyyy/mm/dd","yyyy-mm-dd","dd-mm-yy"...... https://www.automateexcel.com/vba/number-format/
        /// </para>
        /// <para>
        /// Money : $ {*} * # ## 0.00
        /// </para>
        /// </summary>
        public string FormatString { get; set; }



        /// <summary>
        /// 欄位寬度
        /// </summary>
        public double? Width { get; set; }

    }
}
