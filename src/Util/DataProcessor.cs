using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.QuantumContexts;
using Quantum.Framework.WorkContexts;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Quantum.Framework.ImportExport.Util
{
    /// <summary>
    /// 数据导入多线程处理器
    /// </summary>
    public class DataProcessor
    {
        /// <summary>
        /// 并发执行业务
        /// </summary>
        /// <typeparam name="T">导入的数据类型</typeparam>
        /// <param name="workContext"></param>
        /// <param name="data">待处理的数据</param>
        /// <param name="importTask">导入任务</param>
        /// <param name="saveCallback">保存回调函数</param>
        /// <returns></returns>
        public static async Task ProcessConcurrentlyAsync<T>(
            IWorkContext workContext,
            List<ImportItemResult<T>> data,
            ImportTask importTask,
            Func<IWorkContext, ImportItemResult<T>, Task> saveCallback,
            int maxConcurrency = 3
        )
        {
            // 最大并发数合法性简单检查
            if (maxConcurrency <= 1) maxConcurrency = 3;
            // Values of 1 or below become 3, and values of 8 or above become 8, so the effective
            // range is 2 to 8.
            if (maxConcurrency >= 8) maxConcurrency = 8;

            // The loop waits here before each item, so at most maxConcurrency callbacks run at the
            // same time.
            var semaphore = new SemaphoreSlim(maxConcurrency, maxConcurrency);

            var tasks = new List<Task>();
            foreach (var item in data)
            {
                await semaphore.WaitAsync();
                var task = Task.Run(async () =>
                {
                    // Each item gets its own scope and work context, because parallel callbacks
                    // must not share one context. The scope is disposed once the item is done.
                    using var scope = workContext.CreateScopeWithWorkContextForNewTask();
                    try
                    {
                        //执行业务
                        await saveCallback(scope.WorkContext, item);
                        // A failing item never stops the run. Its exception is stored on the item,
                        // and the caller has to check IsSuccess and Ex.
                        item.IsSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        item.Ex = ex;
                        item.IsSuccess = false;
                    }
                    finally
                    {
                        // Progress goes up by 1 per item whether it succeeded or failed, so it
                        // reaches data.Count once all items are done.
                        importTask.Increment(1);
                        semaphore.Release();
                    }
                });
                tasks.Add(task);
            }

            // An empty data list finishes at once with no progress increments.
            await Task.WhenAll(tasks);
        }
    }
}
