/*
 * Bundles one import configuration header with its field definitions. As on the export side, the
 * field list starts as null.
 */
using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.DTO.Import
{
    public class UdfImportConfigDTO
    {
        public MetaImportConfigDTO MetaImportConfig { get; set; }
        public List<MetaImportFieldDTO> MetaImportFields { get; set; }
    }
}
