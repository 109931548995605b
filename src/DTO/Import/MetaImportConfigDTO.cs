/*
 * Holds the stored settings of one import template: its identifying codes and name, the file
 * format, the sheet layout positions, and flags that control batch or partial import, sheet
 * merging, activation and handling of data that already exists. The executor in this document
 * relies on TITLE_LINE and DATA_START_COLUMN being 1-based, requires IS_ACTIVE to be true, and
 * compares IS_MERGE_SHEET with the flag stored in a downloaded template.
 */
using Quantum.Framework.ImportExport.DTO.Enums;
using System;

namespace Quantum.Framework.ImportExport.DTO.Import
{
    public class MetaImportConfigDTO
    {
        public string UDF_IMPORT_ID { get; set; }
        public string SYS_ID { get; set; }
        public string MODULE_CODE { get; set; }
        public string BUSINESS_TYPE { get; set; }
        /// <summary>
        /// A constant, so it belongs to the type and is fixed at compile time; BUSINESS_TYPE itself
        /// has no initializer and starts as null.
        /// </summary>
        public const string BUSINESS_TYPE_DEFAULT = "default";
        public string TEMPLATE_NAME { get; set; }
        /// <summary>
        /// 导入文件的格式
        /// </summary>
        public ExcelFormat EXCEL_FORMAT { get; set; }
        /// <summary>
        /// 是否允许部分导入
        /// </summary>
        public bool ALLOW_PARTIAL_IMPORT { get; set; }
        /// <summary>
        /// 模板级别
        /// </summary>
        public TemplateLevel TEMPLATE_LEVEL { get; set; }

        /// <summary>
        /// 标题行
        /// </summary>
        public int TITLE_LINE { get; set; } = 1;

        /// <summary>
        /// 数据起始行
        /// </summary>
        public int DATA_START_LINE { get; set; } = 2;

        /// <summary>
        /// 数据起始列
        /// </summary>
        public int DATA_START_COLUMN { get; set; } = 1;

        /// <summary>
        /// 数据截至列
        /// </summary>
        public int DATA_END_COLUMN { get; set; }

        /// <summary>
        /// 批量导入/逐行导入，默认为false
        /// </summary>
        public bool IS_BATCH_IMPORT { get; set; }
        /// <summary>
        /// 是否合并Sheet页，默认false 
        /// </summary>
        public bool IS_MERGE_SHEET { get; set; }
        /// <summary>
        /// 序号
        /// </summary>
        public int SEQ_NO { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IS_ACTIVE { get; set; }
        /// <summary>
        /// 是否系统预置
        /// </summary>
        public bool IS_SYS { get; set; }
        /// <summary>
        /// 导入数据已存在处理方式
        /// </summary>
        public DataExistsProcessingMode DATA_EXISTS_PROCESSING_MODE { get; set; }
        public string AUTHORIZED_WAREHOUSE { get; set; }
        public string CREATED_BY { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date holds DateTime.MinValue rather than null; the same
        /// applies to UPDATED_DATE.
        /// </summary>
        public DateTime CREATED_DATE { get; set; }
        public string UPDATED_BY { get; set; }
        public DateTime UPDATED_DATE { get; set; }

    }
}
