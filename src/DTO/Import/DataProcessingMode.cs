using Quantum.Framework.ImportExport.DTO.Enums;
using Quantum.Framework.ImportExport.DTO.Import;

namespace Quantum.Framework.ImportExport.DTO.Import
{
    /// <summary>
    /// 数据处理模式
    /// </summary>
    public class DataProcessingMode
    {
        /// <summary>
        /// 允许部分导入
        /// </summary>
        public bool AllowPartialImport { get; internal set; }

        /// <summary>
        /// 数据存在时的处理方式
        /// </summary>
        public DataExistsProcessingMode DataExistsProcessingMode { get; internal set; }
    }
}
