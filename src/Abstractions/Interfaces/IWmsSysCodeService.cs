using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.Abstractions.Interfaces
{
    /// <summary>
    /// 系統碼 - WMS限定系統代號
    /// </summary>
    public interface IWmsSysCodeService
    {
        /// <summary>
        /// 取得WMS代碼明細
        /// </summary>
        /// <param name="codeType"> 類型 </param>
        List<SysCodeDetail> GetWmsCodeDetail(string codeType);
    }
}
