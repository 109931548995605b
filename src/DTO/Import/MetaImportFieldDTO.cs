/*
 * Describes one importable column: its sheet and model, sort position, key, required and import
 * flags, an optional dictionary code and source, a default value, an optional display name and
 * column comment, and audit fields.
 */
using System;

namespace Quantum.Framework.ImportExport.DTO.Import
{
    public class MetaImportFieldDTO
    {
        public string SYS_ID { get; set; }

        public string MODULE_CODE { get; set; }

        public string BUSINESS_TYPE { get; set; }

        public string FIELD_NAME { get; set; }

        public int SORT_ID { get; set; }

        public bool IS_KEY_FIELD { get; set; }

        public bool IS_REQUIRED { get; set; }

        public bool IS_IMPORT { get; set; }

        public string SHEET_NAME { get; set; }

        public int SHEET_SEQ_NO { get; set; }

        public string SHEET_MODEL { get; set; }

        public string DIC_CODE { get; set; }

        public string DIC_SOURCE { get; set; }

        public string CREATED_BY { get; set; }

        public DateTime CREATED_DATE { get; set; }

        public string UPDATED_BY { get; set; }

        public DateTime UPDATED_DATE { get; set; }

        /// <summary>
        /// Kept as a string regardless of the type of the property the field fills.
        /// </summary>
        public string DEFAULT_VALUE { get; set; }

        /// <summary>
        /// 显示名称，如果指定将代替FIELD_NAME显示在导出文件中
        /// </summary>
        public string DISPLAY_NAME { get; set; }
        /// <summary>
        /// 列备注，如果指定，将为相应列添加备注
        /// </summary>
        public string COLUMN_COMMENT { get; set; }
    }
}
