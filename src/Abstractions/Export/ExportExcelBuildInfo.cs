using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.Abstractions.Export
{
    /// <summary>
    /// 匯出過程的狀態：一個列舉器供所有檔案共用，由DataProvider讀取並標記是否換檔或結束
    /// </summary>
    public class ExportExcelBuildInfo<T>
    {
        /// <summary>
        /// 資料列舉器
        /// </summary>
        public IEnumerator<T> Enumerator { get; set; }

        /// <summary>
        /// 已讀取的資料筆數
        /// </summary>
        public int EnumeratorIndex { get; set; }

        /// <summary>
        /// 資料已讀完
        /// </summary>
        public bool IsBreak { get; set; }

        /// <summary>
        /// 達到單檔最大行數，需要下一個檔案
        /// </summary>
        public bool NextFile { get; set; }

        /// <summary>
        /// 目前檔案已寫入資料
        /// </summary>
        public bool NewFileHasLine { get; set; }
    }
}
