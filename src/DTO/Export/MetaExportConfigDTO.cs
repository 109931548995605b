/*
 * Plain data carrier for one export template record: identifiers, Excel format and template level
 * enums, sheet and output file names, an active flag, user, role and warehouse strings, and audit
 * fields. It has no behavior of its own.
 */
using System;
using Quantum.Framework.ImportExport.DTO.Enums;

namespace Quantum.Framework.ImportExport.DTO.Export
{
    public class MetaExportConfigDTO
    {
        public string UDF_EXPORT_ID { get; set; }

        public string SYS_ID { get; set; }

        public string MODULE_CODE { get; set; }

        public string TEMPLATE_NAME { get; set; }

        public ExcelFormat EXCEL_FORMAT { get; set; }

        public TemplateLevel TEMPLATE_LEVEL { get; set; }

        public int SEQ_NO { get; set; }

        public string SHEET_NAME { get; set; }

        public string EXPORT_FILE_NAME { get; set; }

        public bool IS_ACTIVE { get; set; }

        public string USER_ID { get; set; }

        public string ROLE_IDS { get; set; }

        public string AUTHORIZED_WAREHOUSE { get; set; }

        public string CREATED_BY { get; set; }

        /// <summary>
        /// DateTime is a value type, so CREATED_DATE and UPDATED_DATE default to DateTime.MinValue,
        /// not null, when they are not set.
        /// </summary>
        public DateTime CREATED_DATE { get; set; }

        public string UPDATED_BY { get; set; }

        public DateTime UPDATED_DATE { get; set; }
    }
}
