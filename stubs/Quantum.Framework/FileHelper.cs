// Stand-in for the Quantum web framework's file helpers: random temp file paths and streams that
// delete their file when closed.
using System;
using System.IO;

namespace Quantum.Framework.WebApp.FileEx
{
    public static class FileHelper
    {
        /// <summary>A new random file name with the given extension in a temp folder that it creates.</summary>
        public static string GetRandomFullFilePath(string extension)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Quantum.Framework")).FullName;
            return Path.Combine(folder, Guid.NewGuid().ToString("N") + extension);
        }

        public static FileStream NewFileStream_DeleteOnClose(this string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
        }
    }
}
