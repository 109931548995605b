/*
 * Describes one exported column: its field name, sort position and export flag, the sheet it is
 * placed on, an optional dictionary code and source, an optional display name, and audit fields.
 */
using System;

namespace Quantum.Framework.ImportExport.DTO.Export
{
    public class MetaExportFieldDTO
    {
        public string SYS_ID { get; set; }

        public string MODULE_CODE { get; set; }

        public string FIELD_NAME { get; set; }

        public int SORT_ID { get; set; }

        public bool IS_EXPORT { get; set; }

        public string SHEET_NAME { get; set; }

        /// <summary>
        /// SHEET_NAME, SHEET_SEQ_NO and SHEET_MODEL together place the field on a sheet, using the
        /// same property names as the import side.
        /// </summary>
        public int SHEET_SEQ_NO { get; set; }

        public string SHEET_MODEL { get; set; }
        public string DIC_CODE { get; set; }
        public string DIC_SOURCE { get; set; }

        public string CREATED_BY { get; set; }

        public DateTime CREATED_DATE { get; set; }

        public string UPDATED_BY { get; set; }

        public DateTime UPDATED_DATE { get; set; }

        /// <summary>
        /// 显示名称，如果指定将代替FIELD_NAME显示在导出文件中
        /// </summary>
        public string DISPLAY_NAME { get; set; }
    }
}
