/*
 * Supplies the host's own implementations of the library's service interfaces. It provides an
 * exception type and its factory, which the host's middleware turns into a 400 reply, and import
 * templates and code lists loaded once from JSON files in their constructors and then served from
 * memory. It also provides a file service that moves finished files into one storage folder. A
 * missing or malformed JSON file therefore fails when the object is built, not at the first
 * lookup.
 */
using Newtonsoft.Json;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.ImportExport.DTO.Import;

namespace ImportExportHost
{
    /// <summary>The error users are meant to read; the host answers it with 400 and its message.</summary>
    public class BusinessException : Exception
    {
        public BusinessException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }

    public class BusinessExceptionFactory : IBusinessExceptionFactory
    {
        public Exception NewBusinessException(string msg) => new BusinessException(msg);

        public Exception NewBusinessException(string msg, Exception ex) => new BusinessException(msg, ex);
    }

    /// <summary>Import templates read from templates.json.</summary>
    public class JsonTemplateGetter : IExcelTemplateGetter
    {
        private readonly List<UdfImportConfigDTO> _configs;

        public JsonTemplateGetter(string path)
        {
            _configs = JsonConvert.DeserializeObject<List<UdfImportConfigDTO>>(File.ReadAllText(path))!;
        }

        /// <summary>
        /// An unknown id completes with null despite the non-null signature. If two templates share
        /// an id, the first in the file wins.
        /// </summary>
        public Task<UdfImportConfigDTO> GetImportConfigAsync(string configId) => Task.FromResult(_configs.FirstOrDefault(x => x.MetaImportConfig.UDF_IMPORT_ID == configId)!);

        /// <summary>
        /// Returns the same list instance on every call, unfiltered, so a caller that changes it
        /// changes what later lookups see.
        /// </summary>
        public Task<List<UdfImportConfigDTO>> GetAuthorizedImportConfigs() => Task.FromResult(_configs);
    }

    /// <summary>Code lists by code type, read from codes.json.</summary>
    public class JsonCodeService : IConfigSysCodeService, IWmsSysCodeService
    {
        private readonly Dictionary<string, List<SysCodeDetail>> _codes;

        public JsonCodeService(string path)
        {
            _codes = JsonConvert.DeserializeObject<Dictionary<string, List<SysCodeDetail>>>(File.ReadAllText(path))!;
        }

        public List<SysCodeDetail> GetPublicCodeDetail(string codeType) => Get(codeType);

        public List<SysCodeDetail> GetPrivateCodeDetail(string codeType) => Get(codeType);

        public List<SysCodeDetail> GetWmsCodeDetail(string codeType) => Get(codeType);

        /// <summary>
        /// All three public lookups share this one dictionary, so a code type gets the same list
        /// whichever kind is asked for. An unknown code type gets a fresh empty list rather than
        /// null.
        /// </summary>
        private List<SysCodeDetail> Get(string codeType) => _codes.TryGetValue(codeType, out var codes) ? codes : new List<SysCodeDetail>();
    }

    /// <summary>Keeps files in a storage folder; the stored path's file name is what GET /files/{name} serves.</summary>
    public class FolderFileService : IFileService
    {
        public FolderFileService(string folder)
        {
            // Creates the folder if missing and stores its absolute path, which /files/{name} also
            // combines against.
            Folder = Directory.CreateDirectory(folder).FullName;
        }

        public string Folder { get; }

        public string SaveAndDeleteFile(string localFile)
        {
            // Only the file name is kept, so C:\tmp\a.xlsx becomes Folder\a.xlsx. The move
            // overwrites an earlier file of the same name, and the local file no longer exists
            // afterwards.
            var stored = Path.Combine(Folder, Path.GetFileName(localFile));
            File.Move(localFile, stored, true);
            return stored;
        }
    }
}
