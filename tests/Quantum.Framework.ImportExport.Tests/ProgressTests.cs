/*
 * Checks that ImportTask and ExportTask keep their progress in Redis: one instance writes, and a
 * second instance reading the same id sees each stage, the counts, the fraction, the file and the
 * error message. The tests also cover argument checks, a second BeginTask on a begun task, and an
 * unknown id reading as null.
 */
using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.Redis;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Quantum.Framework.ImportExport.Tests
{
    public class ProgressTests
    {
        private static IRedisClient Redis => TestHost.Services.GetRequiredService<IRedisClient>();

        /// <summary>
        /// A fresh id for each task keeps the tests from reading each other's progress.
        /// </summary>
        private static string NewId() => Guid.NewGuid().ToString("N");

        [Fact]
        public async Task ImportTaskKeepsItsStagesInRedis()
        {
            var task = new ImportTask(Redis);
            var id = await task.BeginTask(NewId());
            var reader = new ImportTask(Redis);
            Assert.Equal(ImportProcessStatus.ReadingExcel, (await reader.GetImportTaskProgress(id)).Status);

            await task.BeginDataProgress(4);
            // Increment is not awaited, yet the next read must already see 2 of 4 done, which
            // gives a Progress of 0.55 rather than 0.5.
            task.Increment(2);
            var saving = await reader.GetImportTaskProgress(id);
            Assert.Equal((ImportProcessStatus.Saving, 4, 2), (saving.Status, saving.TotalCount, saving.ExecutedCount));
            Assert.Equal(0.55, saving.Progress, 6);
            Assert.Throws<ArgumentException>(() => task.Increment(-1));

            // The 1 and 3 passed here end up as FailedCount and SucceededCount, beside
            // ExecutedCount 4.
            await task.SetBuildErrorFile(1, 3);
            // Completing without success requires an error file; once one is given, both its path
            // and its name are reported and Progress reaches 1.0.
            await Assert.ThrowsAsync<ArgumentNullException>(() => task.SetCompleted(false));
            await task.SetCompleted(false, new TempFileInfo { TempFilePath = "/files/e.xlsx", OriginalFileName = "e.xlsx" });
            var done = await reader.GetImportTaskProgress(id);
            Assert.Equal((ImportProcessStatus.Completed, false, 4, 3, 1, "/files/e.xlsx", "e.xlsx", 1.0), (done.Status, done.IsSuccess, done.ExecutedCount, done.SucceededCount, done.FailedCount, done.ErrorFile, done.OriginalFileName, done.Progress));
        }

        [Fact]
        public async Task ImportTaskErrorNamesTheStageItFailedIn()
        {
            var task = new ImportTask(Redis);
            var id = await task.BeginTask(NewId());
            await task.BeginDataProgress(1);
            // A task instance that has already begun refuses to begin a second one.
            await Assert.ThrowsAsync<Exception>(() => task.BeginTask(NewId()));

            await task.SetError(new InvalidOperationException("boom", new Exception("inner cause")));

            var error = await new ImportTask(Redis).GetImportTaskProgress(id);
            // Msg is the stage prefix followed by the outer message, while DetailError also holds
            // the inner exception's text.
            Assert.Equal((ImportProcessStatus.Error, "保存数据异常：boom", false), (error.Status, error.Msg, error.IsSuccess));
            Assert.Contains("inner cause", error.DetailError);
        }

        [Fact]
        public async Task ExportTaskKeepsItsProgressInRedis()
        {
            var task = new ExportTask(Redis);
            var id = await task.BeginTask(NewId(), 40, "lines");
            var reader = new ExportTask(Redis);
            var begun = await reader.GetExportTaskProgress(id);
            Assert.Equal((ExportProcessStatus.Processing, 40, 0.05, "lines"), (begun.Status, begun.TotalCount, begun.Progress, begun.BussinessName));

            task.Increment(20);
            // The figures fit a start of 0.05 plus 0.95 of the executed share: 0.05 + 0.95 × 20/40
            // = 0.525.
            Assert.Equal(0.525, (await reader.GetExportTaskProgress(id)).Progress, 6);

            await task.SetCompleted(new TempFileInfo { TempFilePath = "/files/x.zip", OriginalFileName = "x.zip" });
            var done = await reader.GetExportTaskProgress(id);
            Assert.Equal((ExportProcessStatus.Completed, true, 40, "/files/x.zip", "x.zip"), (done.Status, done.IsSuccess, done.ExecutedCount, done.ExportFile, done.OriginalFileName));

            // SetError still applies after completion: it replaces Completed with Error and sets
            // IsSuccess to false.
            await task.SetError(new Exception("disk full"));
            var failed = await reader.GetExportTaskProgress(id);
            Assert.Equal((ExportProcessStatus.Error, "导出异常：disk full", false), (failed.Status, failed.Msg, failed.IsSuccess));
        }

        [Fact]
        public async Task UnknownTaskIdReadsNull()
        {
            Assert.Null(await new ImportTask(Redis).GetImportTaskProgress(NewId()));
            Assert.Null(await new ExportTask(Redis).GetExportTaskProgress(NewId()));
        }
    }
}
