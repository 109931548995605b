/*
 * Groups what an import needs to read one worksheet into an entity: which property receives the
 * sheet, what type its rows become, how far reading has got, and the column mappings collected in
 * Fields.
 */
using Quantum.Framework.ImportExport.DTO.Import;
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Quantum.Framework.ImportExport.Abstractions
{
    /// <summary>
    /// Sheet实体类和导入配置映射类
    /// </summary>
    internal class SheetModelInfoTemp
    {
        public int CurrentRowIndex { get; set; }

        public PropertyInfo SheetPropertyInfo { get; set; }

        public Type SheetItemPropertyType { get; set; }

        public string SHEET_MODEL { get; set; }

        public string SHEET_NAME { get; set; }

        public int SHEET_SEQ_NO { get; set; }

        /// <summary>
        /// 是否是集合类型
        /// </summary>
        public bool IsList { get; set; }

        /// <summary>
        /// 是主sheet而不是名细sheet
        /// </summary>
        public bool IsMainSheet { get; set; }

        /// <summary>
        /// Created empty with the object and exposed get-only, so mappings are added to this list
        /// and the list itself is never replaced.
        /// </summary>
        public List<FieldInfoTemp> Fields { get; } = new List<FieldInfoTemp>();
    }
}
