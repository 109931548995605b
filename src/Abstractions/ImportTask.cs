/*
 * Publishes the progress of one import job to Redis as a JSON snapshot of ImportTaskResult, stored
 * under "ImportTask:" plus the task id with a 120-second expiry. BeginTask must run first, because
 * it fixes the id, creates the shared result object and starts a background loop that keeps
 * extending the key's expiry until the instance is disposed. The stage methods and Increment then
 * change that one result object and rewrite the whole snapshot each time, moving Progress from
 * 0.02 through 0.1 and 0.98 to 1. GetImportTaskProgress reads any task's snapshot back.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Quantum.Framework.Redis;

namespace Quantum.Framework.ImportExport.Abstractions
{
    public class ImportTask : IDisposable
    {
        private ImportTaskResult _importTaskResult;
        private readonly IRedisClient _redisClient;
        private bool _isDisposed;
        private string _taskId;
        /// <summary>
        /// Seconds between watchdog refreshes; the key lives four times this long, 120 seconds, so
        /// the snapshot survives up to three missed refreshes.
        /// </summary>
        private const int WATCHDOG_INTERVAL = 30;

        private string _redisKey => "ImportTask:" + _taskId;

        public ImportTask(IRedisClient redisClient)
        {
            _redisClient = redisClient;
        }

        internal async Task<string> BeginTask(string taskId)
        {
            // A second call on the same instance throws, so one instance tracks exactly one task
            // id.
            if (!string.IsNullOrWhiteSpace(_taskId))
            {
                throw new Exception(string.Format("{0}已经执行", nameof(BeginTask)));
            }

            _taskId = taskId;
            _importTaskResult = new ImportTaskResult
            {
                Msg = "开始读取Excel",
                Progress = 0.02,
                Status = ImportProcessStatus.ReadingExcel
            };
            await SetProgress(_importTaskResult);

            // Watchdog: after each 30-second delay it pushes the key's expiry back to 120 seconds.
            // It stops after disposal, or when Redis reports the expiry could not be set, such as
            // when the key no longer exists. Redis errors are swallowed so a passing failure does
            // not end the loop.
            var task = new Task(async () =>
            {
                while (!_isDisposed)
                {
                    await Task.Delay(TimeSpan.FromSeconds(WATCHDOG_INTERVAL));
                    try
                    {
                        var isKeyExpire = await _redisClient.KeyExpireAsync(_redisKey, TimeSpan.FromSeconds(WATCHDOG_INTERVAL * 4));
                        if (isKeyExpire == false)
                            break;
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            // The task is not awaited, so BeginTask returns the id while the watchdog keeps
            // running.
            task.Start();
            return _taskId;
        }

        private async Task SetProgress(ImportTaskResult importTaskResult)
        {
            var message = JsonConvert.SerializeObject(importTaskResult);
            // Each write replaces the whole snapshot and resets its expiry to 120 seconds.
            await _redisClient.StringSetAsync(_redisKey, message, TimeSpan.FromSeconds(WATCHDOG_INTERVAL * 4));
        }

        internal async Task BeginDataProgress(int totalCount)
        {
            _importTaskResult.Msg = "开始保存数据";
            _importTaskResult.Status = ImportProcessStatus.Saving;
            _importTaskResult.TotalCount = totalCount;
            _importTaskResult.Progress = 0.1;

            await SetProgress(_importTaskResult);
        }

        internal async Task SetCompleted(bool isSuccess, TempFileInfo errorFile = null)
        {
            _importTaskResult.Msg = "导入结束";
            _importTaskResult.Status = ImportProcessStatus.Completed;
            _importTaskResult.Progress = 1;
            _importTaskResult.IsSuccess = isSuccess;
            // Completion reports every record as executed, regardless of how many Increment calls
            // were counted.
            _importTaskResult.ExecutedCount = _importTaskResult.TotalCount;
            if (isSuccess == false)
            {
                // A failed completion needs the error file; without it this throws before anything
                // is written to Redis.
                if (errorFile == null) throw new ArgumentNullException(nameof(errorFile), "错误文件不能为空");
                _importTaskResult.ErrorFile = errorFile.TempFilePath;
                _importTaskResult.OriginalFileName = errorFile.OriginalFileName;
            }

            await SetProgress(_importTaskResult);
        }

        internal async Task SetBuildErrorFile(int errCount, int succeededCount)
        {
            _importTaskResult.Msg = "创建错误文件";
            _importTaskResult.Status = ImportProcessStatus.BuildErrorFile;
            _importTaskResult.Progress = 0.98;
            _importTaskResult.IsSuccess = false;
            _importTaskResult.FailedCount = errCount;
            _importTaskResult.SucceededCount = succeededCount;
            _importTaskResult.ExecutedCount = _importTaskResult.TotalCount;
            await SetProgress(_importTaskResult);
        }

        internal async Task SetSucceededCount(int succeededCount)
        {
            _importTaskResult.SucceededCount = succeededCount;
            await SetProgress(_importTaskResult);
        }

        internal async Task SetError(Exception ex)
        {
            var progressText = string.Empty;
            // The stage reached before the failure chooses the message prefix; from any other
            // status the prefix is empty and the message starts with the colon.
            switch (_importTaskResult.Status)
            {
                case ImportProcessStatus.ReadingExcel:
                    progressText = "读取Excel异常";
                    break;
                case ImportProcessStatus.Saving:
                    progressText = "保存数据异常";
                    break;
                case ImportProcessStatus.BuildErrorFile:
                    progressText = "创建错误文件异常";
                    break;
                default:
                    break;
            }

            _importTaskResult.Msg = $"{progressText}：{ex.Message}";
            _importTaskResult.Status = ImportProcessStatus.Error;
            _importTaskResult.Progress = 1;
            _importTaskResult.IsSuccess = false;
            _importTaskResult.DetailError = ex.FullMessageAndStackTrace();
            await SetProgress(_importTaskResult);
        }

        void IDisposable.Dispose()
        {
            // Only sets the flag; the watchdog sees it after its current 30-second delay, then
            // stops refreshing so the key expires.
            _isDisposed = true;
        }

        public void Increment(int count = 1)
        {
            if (count < 0)
            {
                throw new ArgumentException($"{nameof(count)}必须大于等于0");
            }

            // The lock serializes concurrent callers so counts are not lost and snapshots are
            // written in order; Wait blocks the caller until Redis accepts the write.
            lock (_importTaskResult)
            {
                _importTaskResult.ExecutedCount += count;
                // Executed records fill the band from 0.1 to 1.0: with TotalCount 200 and
                // ExecutedCount 50, Progress is 50/200*0.9+0.1 = 0.325.
                _importTaskResult.Progress = (double)_importTaskResult.ExecutedCount / _importTaskResult.TotalCount * 0.9 + 0.1;
                SetProgress(_importTaskResult).Wait();
            }
        }

        /// <summary>
        /// 获取导入任务执行进度
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public async Task<ImportTaskResult> GetImportTaskProgress(string taskId)
        {
            // This reads the given task's key and leaves the instance's own task id as it is, so
            // later writes still go to the task this instance began.
            var jsonString = await _redisClient.StringGetAsync("ImportTask:" + taskId);
            // A missing or expired key yields null rather than an empty result.
            if (string.IsNullOrEmpty(jsonString))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<ImportTaskResult>(jsonString);
        }
    }
}
