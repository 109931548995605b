namespace Quantum.Framework.ImportExport.Abstractions.Interfaces
{
    /// <summary>
    /// IFileService file save
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// 保存檔案及刪除本機檔案
        /// </summary>
        string SaveAndDeleteFile(string localFile);
    }
}
