namespace Quantum.Framework.ImportExport.Abstractions
{
    /// <summary>
    /// 导出任务的进度
    /// </summary>
    public class ExportTaskResult
    {
        /// <summary>
        /// 需要导出的总行数
        /// </summary>
        public int TotalCount { set; get; }

        /// <summary>
        /// 已经处理的行数
        /// </summary>
        public int ExecutedCount { set; get; }

        /// <summary>
        /// 任务是否成功
        /// </summary>
        public bool IsSuccess { set; get; }

        /// <summary>
        /// 导出成功，文件下载地址
        /// </summary>
        public string ExportFile { set; get; }

        /// <summary>
        /// 导出文件原文件名
        /// </summary>
        public string OriginalFileName { set; get; }

        /// <summary>
        /// 消息描述
        /// </summary>
        public string Msg { set; get; }

        /// <summary>
        /// 错误详情，堆栈、内部SQL之类的
        /// </summary>
        public string DetailError { set; get; }

        /// <summary>
        /// 状态
        /// </summary>
        public ExportProcessStatus Status { set; get; }

        /// <summary>
        /// 完成进度 单位是0~1
        /// 
        /// 等于1时认为导出任务完成
        /// </summary>
        public double Progress { set; get; }

        /// <summary>
        /// 业务名称
        /// </summary>
        public string BussinessName { set; get; }
    }
}
