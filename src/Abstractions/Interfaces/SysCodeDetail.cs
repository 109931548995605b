/*
 * Plain data holders: SysCodeDetail describes one code entry, and CodeDetails groups lists of such
 * entries in three string-keyed dictionaries.
 */
using System.Collections.Generic;

namespace Quantum.Framework.ImportExport.Abstractions.Interfaces
{
    public class SysCodeDetail
    {
        public string CodeType { get; set; }
        public string CodeId { get; set; }
        public string CodeName { get; set; }
        public bool IsActive { get; set; }
    }

    class CodeDetails
    {
        /// <summary>
        /// Each dictionary starts empty, so entries can be added before any assignment, but the
        /// public setter can still replace it.
        /// </summary>
        public Dictionary<string, List<SysCodeDetail>> PrivateCodeDetail { get; set; } = new Dictionary<string, List<SysCodeDetail>>();
        public Dictionary<string, List<SysCodeDetail>> PublicCodeDetail { get; set; } = new Dictionary<string, List<SysCodeDetail>>();
        public Dictionary<string, List<SysCodeDetail>> WmsCodeDetail { get; set; } = new Dictionary<string, List<SysCodeDetail>>();
    }
}
