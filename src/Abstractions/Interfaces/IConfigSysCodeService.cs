using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.Abstractions.Interfaces
{
    /// <summary>
    /// 系統碼 - 共用系統 限定系統代號
    /// </summary>
    public interface IConfigSysCodeService
    {
        /// <summary>
        /// 取得共用代碼明細
        /// </summary>
        /// <param name="codeType"> 類型 </param>
        List<SysCodeDetail> GetPublicCodeDetail(string codeType);


        /// <summary>
        /// 取得專屬代碼明細
        /// </summary>
        /// <param name="codeType"> 類型 </param>
        List<SysCodeDetail> GetPrivateCodeDetail(string codeType);
    }
}
