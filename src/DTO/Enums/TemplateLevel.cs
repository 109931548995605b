namespace Quantum.Framework.ImportExport.DTO.Enums
{
    /// <summary>
    /// 匯入範本
    /// </summary>
    public enum TemplateLevel
    {
        /// <summary>
        /// 使用者類型
        /// </summary>
        User = 1,

        /// <summary>
        /// 角色類型
        /// </summary>
        Role = 2,

        /// <summary>
        /// 客戶/發布商類型
        /// </summary>
        Tenant = 3
    }
}
