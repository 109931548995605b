namespace Quantum.Framework.ImportExport.Abstractions.Export
{
    /// <summary>
    /// NewUI欄位資訊
    /// </summary>
    public class NewUIColumnInfo
    {
        /// <summary>
        /// 欄位名稱
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 顯示名稱
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 資料格式化
        /// </summary>
        public string FormatString { get; set; }

        /// <summary>
        /// 資料小數點位數
        /// </summary>
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// 類別字典檔Key
        /// </summary>
        public string DictionaryKey { get; set; }

        /// <summary>
        /// 類別字典檔類型
        /// </summary>
        public string DictionaryType { get; set; }
    }
}
