/*
 * Keeps one export's progress as JSON in Redis under "ExportTask:" plus the task id. BeginTask
 * must run first: it sets the id, writes the initial 5% record and starts a background loop. Every
 * 30 seconds that loop extends the key to 120 seconds, until disposal or until the key is gone.
 * Increment, SetCompleted and SetError change the same result object and rewrite the key, and each
 * write resets the 120-second expiry. GetExportTaskProgress reads any task's record by id.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Quantum.Framework.Redis;
using System;
using System.Threading.Tasks;

namespace Quantum.Framework.ImportExport.Abstractions
{
    public class ExportTask : IDisposable
    {
        private ExportTaskResult _exportTaskResult;
        private readonly IRedisClient _redisClient;
        private bool _isDisposed = false;
        private string _taskId;

        private string _redisKey => "ExportTask:" + _taskId;
        /// <summary>
        /// Seconds between renewals. The key lives four times this, 120 seconds, so it survives a
        /// few missed renewals.
        /// </summary>
        const int WATCHDOG_INTERVAL = 30;

        public ExportTask(IRedisClient redisClient)
        {
            _redisClient = redisClient;
        }

        public async Task<string> BeginTask(string taskId, int totalCount, string bussinessName)
        {
            // A second call throws. The guard tests for blank text, so starting with a null or
            // blank id leaves it open.
            if (!string.IsNullOrWhiteSpace(_taskId))
            {
                throw new Exception($"{nameof(BeginTask)}已经执行");
            }

            this._taskId = taskId;

            _exportTaskResult = new ExportTaskResult()
            {
                BussinessName = bussinessName,
                TotalCount = totalCount,
                Msg = "开始执行导出Excel",
                Progress = 0.05,
                Status = ExportProcessStatus.Processing,
            };

            await SetProgress(_exportTaskResult);

            // The renewal loop is started but not awaited, so BeginTask returns while it keeps
            // running.
            Task.Factory.StartNew(async () =>
            {
                while (!_isDisposed)
                {
                    await Task.Delay(TimeSpan.FromSeconds(WATCHDOG_INTERVAL));
                    try
                    {
                        // KeyExpireAsync returns false once the key no longer exists, which ends
                        // the loop. Redis errors are swallowed, so a failure only skips that
                        // renewal.
                        if (!await _redisClient.KeyExpireAsync(_redisKey, TimeSpan.FromSeconds(WATCHDOG_INTERVAL * 4)))
                        {
                            return;
                        }
                    }
                    catch (Exception)
                    {

                    } 
                }
            });

            return _taskId;
        }

        private async Task SetProgress(ExportTaskResult exportTaskResult)
        {
            string json = JsonConvert.SerializeObject(exportTaskResult);

            await _redisClient.StringSetAsync(_redisKey, json, TimeSpan.FromSeconds(WATCHDOG_INTERVAL * 4));
        }


        public async Task SetCompleted(TempFileInfo tempFileInfo)
        {
            _exportTaskResult.Msg = $"导出结束";
            _exportTaskResult.Status = ExportProcessStatus.Completed;
            _exportTaskResult.Progress = 1;
            _exportTaskResult.IsSuccess = true;

            // ExecutedCount is set to TotalCount so the final record shows every row, whatever
            // Increment reported.
            _exportTaskResult.ExecutedCount = _exportTaskResult.TotalCount;

            _exportTaskResult.ExportFile = tempFileInfo.TempFilePath;
            _exportTaskResult.OriginalFileName = tempFileInfo.OriginalFileName;

            await SetProgress(_exportTaskResult);
        }
        public async Task SetError(Exception ex)
        {
            _exportTaskResult.Msg = $"导出异常：{ex.Message}";
            _exportTaskResult.Status = ExportProcessStatus.Error;
            _exportTaskResult.Progress = 1;
            _exportTaskResult.IsSuccess = false;
            _exportTaskResult.DetailError = ex.FullMessageAndStackTrace();

            await SetProgress(_exportTaskResult);
        }

        /// <summary>
        /// As an explicit interface member, this runs only through IDisposable or a using block.
        /// The loop checks the flag only after its current delay, so one more renewal can still
        /// happen.
        /// </summary>
        void IDisposable.Dispose()
        {
            _isDisposed = true;//停止看门狗
        }

        #region 增量
        public void Increment(int count = 1)
        {
            if (count < 0)
            {
                throw new ArgumentException("count必须大于等于0");
            }

            // The lock keeps count and progress consistent across threads. Wait blocks inside the
            // lock, so Redis writes from concurrent calls go out one at a time.
            lock (_exportTaskResult)
            {
                _exportTaskResult.ExecutedCount += count;
                // Rows are mapped onto 0.05 to 1.0. For example, 50 of 200 gives 0.25 * 0.95 =
                // 0.2375, plus 0.05 = 0.2875. With TotalCount zero, the double division yields NaN
                // or infinity instead of throwing.
                _exportTaskResult.Progress = (double)_exportTaskResult.ExecutedCount / _exportTaskResult.TotalCount * 0.95;
                _exportTaskResult.Progress += 0.05;

                SetProgress(_exportTaskResult).Wait();
            }
        }
        #endregion

        #region GetExportTaskProgress
        /// <summary>
        /// 实时获取导出进度
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public async Task<ExportTaskResult> GetExportTaskProgress(string taskId)
        {
            // This reads the given task's key and leaves the instance's own task id as it is. The
            // method returns null once that key is missing or expired.
            string taskResult = await _redisClient.StringGetAsync("ExportTask:" + taskId);

            if (string.IsNullOrEmpty(taskResult))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<ExportTaskResult>(taskResult);
        }
        #endregion
    }
}
