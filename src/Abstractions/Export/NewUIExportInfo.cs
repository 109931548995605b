using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.Abstractions.Export
{
    /// <summary>
    /// NewUI匯出資訊
    /// </summary>
    public class NewUIExportInfo
    {
        /// <summary>
        /// 系統代號
        /// </summary>
        public string SysId { get; set; }

        /// <summary>
        /// 模組代號
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// 匯出檔案名稱
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 匯出欄位清單
        /// </summary>
        public List<NewUIColumnInfo> Columns { get; set; } = new List<NewUIColumnInfo>();
    }
}
