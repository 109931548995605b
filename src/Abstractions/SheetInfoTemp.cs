/*
 * Holds mutable per-sheet state: reflection data for a sheet's property and item type, its
 * identifiers, list and main-sheet flags, a row cursor and field descriptors.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Quantum.Framework.ImportExport.Abstractions
{
    internal class SheetInfoTemp
    {

        /// <summary>
        /// Starts at zero until a caller sets it.
        /// </summary>
        public int CurrentRowIndex { get; set; }

        public PropertyInfo? SheetPropertyInfo { get; set; }

        public Type? SheetItemPropertyType { get; set; }

        public string? SHEET_MODEL { get; set; }

        public string? SHEET_NAME { get; set; }
        public int SHEET_SEQ_NO { get; set; }

        public bool IsList { get; set; }
        public bool IsMainSheet { get; set; }

        /// <summary>
        /// Get-only and created empty, so it is never null and callers add entries rather than
        /// replace the list.
        /// </summary>
        public List<FieldInfoTemp> Fields { get; } = new List<FieldInfoTemp>();
    }
}
