using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.MessageService
{
    /// <summary>
    /// Runs the start-up step (the database), then the background workers of the service (SQL job
    /// queue, cron jobs, MQ consumers, QR-code watcher), each on its own task until the token is
    /// cancelled. A worker whose setup fails is logged and left out; the others run.
    /// </summary>
    public class cyvivanConnectMessageService : ICyvivanConnectMessageService
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(cyvivanConnectMessageService));
        private const int STOP_TIMEOUT_MS = 10000;

        private readonly Action _startup;
        private readonly List<IMessagingWorker> _workers;
        private readonly List<Task> _tasks = new List<Task>();

        public cyvivanConnectMessageService(Action startup, IEnumerable<IMessagingWorker> workers)
        {
            _startup = startup;
            _workers = workers.ToList();
        }

        public void Start(CancellationToken token)
        {
            _startup();
            foreach (var worker in _workers)
            {
                try
                {
                    worker.Setup(token);
                }
                catch (Exception ex)
                {
                    s_log.Error($"Worker '{worker.Name}' could not be set up and does not run.", ex);
                    continue;
                }
                s_log.Info($"Starting worker '{worker.Name}'.");
                _tasks.Add(Task.Run(() => Run(worker, token)));
            }
        }

        private static async Task Run(IMessagingWorker worker, CancellationToken token)
        {
            try
            {
                await worker.Run(token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                s_log.Error($"Worker '{worker.Name}' stopped with an error.", ex);
            }
        }

        /// <summary>Waits for the workers to end (the token is cancelled first), then disposes them.</summary>
        public void Stop()
        {
            if (!Task.WaitAll(_tasks.ToArray(), STOP_TIMEOUT_MS))
                s_log.Warn($"Not all workers ended within {STOP_TIMEOUT_MS} ms.");
            foreach (var worker in _workers.OfType<IDisposable>())
                worker.Dispose();
            s_log.Info("All workers stopped.");
        }
    }
}
