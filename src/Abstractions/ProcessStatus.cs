/*
 * Lists the stages and end states a process can report as its status.
 */
namespace Quantum.Framework.ImportExport.Abstractions
{
    public enum ProcessStatus
    {
        ReadingExcel,
        Saving,
        BuildErrorFile,
        Completed,
        Error
    }
}
