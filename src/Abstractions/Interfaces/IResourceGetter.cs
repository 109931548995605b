namespace Quantum.Framework.ImportExport.Abstractions.Interfaces
{
    /// <summary>
    /// IResourceGetter
    /// </summary>
    public interface IResourceGetter
    {
        /// <summary>
        /// Gets resource
        /// </summary>
        /// <param name="key">資源代碼</param>
        /// <returns> Resource </returns>
        string GetResource(string key);

        /// <summary>
        /// Gets resource
        /// </summary>
        /// <param name="key">資源代碼</param>
        /// <param name="sysId">系統代碼</param>
        /// <param name="moduleId">模組代碼</param>
        /// <returns></returns>
        string GetResource(string key, string sysId, string moduleId);
    }

}
