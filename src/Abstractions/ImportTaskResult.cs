namespace Quantum.Framework.ImportExport.Abstractions
{
    /// <summary>
    /// Stored as JSON under "ImportTask:" plus the task id. A reader gets null once the key has
    /// expired. Progress is a share between 0 and 1, not a percentage.
    /// </summary>
    public class ImportTaskResult
    {
        /// <summary>
        /// 导入记录总计数
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 已执行的导入记录总数
        /// </summary>
        public int ExecutedCount { get; set; }

        /// <summary>
        /// 成功导入的记录计数
        /// </summary>
        public int SucceededCount { get; set; }

        /// <summary>
        /// 导入失败的记录计数
        /// </summary>
        public int FailedCount { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 错误文件路径
        /// </summary>
        public string ErrorFile { get; set; }

        /// <summary>
        /// 错误文件名
        /// </summary>
        public string OriginalFileName { get; set; }

        /// <summary>
        /// 导入操作消息
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// 详细的错误信息
        /// </summary>
        public string DetailError { get; set; }

        /// <summary>
        /// 当前进度
        /// </summary>
        public ImportProcessStatus Status { get; set; }

        /// <summary>
        /// 完成进度
        /// </summary>
        public double Progress { get; set; }
    }
}
