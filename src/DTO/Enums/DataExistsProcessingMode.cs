namespace Quantum.Framework.ImportExport.DTO.Enums
{
    /// <summary>
    /// 資料已存在處理模式
    /// </summary>
    public enum DataExistsProcessingMode
    {
        /// <summary>
        /// 更新
        /// </summary>
        Update = 1,
        /// <summary>
        /// 略過
        /// </summary>
        Skip = 2,


        /// <summary>
        /// 刪除原始資料並新增
        /// </summary>
        DeleteAndInsert = 3
    }
}
