/*
 * Checks DataProcessor.ProcessConcurrentlyAsync on twelve rows with at most two running at once.
 * Each row runs in a fresh scope that is disposed afterwards. A throwing row is recorded on its
 * own item rather than failing the call, and every row, failed or not, counts towards
 * ExecutedCount.
 */
using Microsoft.Extensions.DependencyInjection;
using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.ImportExport.Util;
using Quantum.Framework.QuantumContexts;
using System.Collections.Concurrent;
using Xunit;

namespace Quantum.Framework.ImportExport.Tests
{
    public class ProcessorTests
    {
        [Fact]
        public async Task EachRowIsSavedInItsOwnScopeAtMostNAtATime()
        {
            using var scope = Context.CreateScopeWithWorkContextForNewTask();
            var task = scope.WorkContext.ServiceProvider.GetRequiredService<ImportTask>();
            var taskId = await task.BeginTask(Guid.NewGuid().ToString("N"));
            var rows = Enumerable.Range(0, 12).Select(x => new ImportItemResult<int>(x)).ToList();
            await task.BeginDataProgress(rows.Count);
            var contexts = new ConcurrentBag<IWorkContext>();
            int running = 0, mostRunning = 0;

            await DataProcessor.ProcessConcurrentlyAsync(scope.WorkContext, rows, task, async (context, item) =>
            {
                contexts.Add(context);
                // running counts the rows inside the handler, and the 30 ms delay keeps them
                // overlapping long enough for the peak to reach the limit of 2.
                var now = Interlocked.Increment(ref running);
                InterlockedMax(ref mostRunning, now);
                await Task.Delay(30);
                Interlocked.Decrement(ref running);
                if (item.Row == 7)
                {
                    throw new InvalidOperationException("row 7 refused");
                }
            }, maxConcurrency: 2);

            Assert.Equal(2, mostRunning);
            Assert.Equal(12, contexts.Distinct().Count());
            Assert.DoesNotContain(scope.WorkContext, contexts);
            // Resolving a service from a disposed scope's provider throws, which shows that every
            // per-row scope was ended.
            Assert.All(contexts, x => Assert.Throws<ObjectDisposedException>(() => x.ServiceProvider.GetService<ImportTask>()));
            Assert.Equal(new[] { 7 }, rows.Where(x => !x.IsSuccess).Select(x => x.Row));
            Assert.Equal("row 7 refused", rows[7].Ex.Message);
            Assert.Equal(12, (await task.GetImportTaskProgress(taskId)).ExecutedCount);
        }

        /// <summary>
        /// Raises target to value unless target is already at least as large; if another thread
        /// changes target between the read and CompareExchange, the loop reads it again and
        /// retries.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = target) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }
    }
}
