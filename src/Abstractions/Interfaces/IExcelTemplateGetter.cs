using Quantum.Framework.ImportExport.DTO.Import;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quantum.Framework.ImportExport.Abstractions.Interfaces
{
    /// <summary>
    /// Excel Template Getter
    /// </summary>
    public interface IExcelTemplateGetter
    {
        /// <summary>
        /// Gets import config by id.
        /// </summary>
        /// <param name="configId"></param>
        /// <returns></returns>
        Task<UdfImportConfigDTO> GetImportConfigAsync(string configId);

        /// <summary>
        /// Gets import config list which the user has authorized
        /// </summary>
        /// <returns></returns>
        Task<List<UdfImportConfigDTO>> GetAuthorizedImportConfigs();
    }
}
