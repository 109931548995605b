/*
 * Bundles one export configuration header with its field definitions. The list is not initialized
 * here, so it stays null until it is assigned.
 */
using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.DTO.Export
{
    public class UdfExportConfigDTO
    {
        public MetaExportConfigDTO MetaExportConfig { get; set; }
        public List<MetaExportFieldDTO> MetaExportFields { get; set; }
    }
}
