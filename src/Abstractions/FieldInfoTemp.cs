/*
 * Pairs one import field configuration with the entity property it fills and the spreadsheet
 * column it is read from.
 */
using Quantum.Framework.ImportExport.DTO.Import;
using System.Reflection;

namespace Quantum.Framework.ImportExport.Abstractions
{
    /// <summary>
    /// 实体类型属性和导入配置映射类
    /// </summary>
    internal class FieldInfoTemp
    {
        /// <summary>
        /// Holds -1 until a real column index is assigned.
        /// </summary>
        public int ColumnIndex { get; set; } = -1;

        public string DISPLAY_NAME { get; set; }

        public MetaImportFieldDTO Field { get; set; }

        public PropertyInfo FieldPropertyInfo { get; set; }
    }
}
