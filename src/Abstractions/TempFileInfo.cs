/*
 * Holds a temporary file's path, original name and MIME type, which only this assembly can set.
 */
namespace Quantum.Framework.ImportExport.Abstractions
{
    public class TempFileInfo
    {
        public string TempFilePath { get; internal set; }
        public string OriginalFileName { get; internal set; }
        public string MIME { get; internal set; }
    }
}
