using System;
using System.Threading;
using System.Threading.Tasks;

namespace cyvivan.Connect
{
    /// <summary>
    /// Static helpers for retrying an action and for running work on a pool thread with an optional
    /// continuation on the caller's synchronization context.
    /// </summary>
    public static class FuncHelper
    {
        /// <summary>
        /// Without whileNotCond the loop stops at the first success; with it, success does not stop
        /// the loop and it runs until the condition turns true or NoOfLoops trials are used.
        /// NoOfLoops of zero or less runs nothing and never throws.
        /// </summary>
        public static void TryAndCatchWhile(
            Action action,
            int NoOfLoops,
            string exceptionMessage = "",
            int waitBeetweenTrials = 10,
            Func<bool> whileNotCond = null
            )
        {
            int retries = 0;
            Exception exception = null;
            bool tryTouches1Time = false;

            if (whileNotCond == null)
            {
                tryTouches1Time = true;
                whileNotCond = () => false;
            }

            while (retries < NoOfLoops && !whileNotCond())
            {
                try
                {
                    // Linear back-off before each trial: with the default 10 ms the waits are 0,
                    // 10, 20, 30 ms, so the first trial starts at once.
                    Thread.Sleep(retries*waitBeetweenTrials);
                    action();
                    if (tryTouches1Time) {
                        return;
                    }
                    // success!
                }
                catch (Exception e)
                {
                    exception = e;
                }
                finally
                {
                    retries++;
                }
            }
            // Only the last caught exception is wrapped, and only if the condition has not been
            // met; with a condition, an earlier failure still throws when later trials succeed but
            // the condition stays false.
            if (exception != null && !whileNotCond())
                throw new Exception(
                    exceptionMessage + "\tRepeated call could not be executed. Aborted after " +
                    retries + "trials!", exception);
        }

        private static CancellationTokenSource tokenSource2;

        /// <summary>
        /// Each read replaces the shared source, so Cancel reaches only the token handed out most
        /// recently; earlier running work keeps a token that is no longer cancelled.
        /// </summary>
        private static CancellationToken CancellationToken
        {
            get
            {
                tokenSource2 = new CancellationTokenSource();
                return tokenSource2.Token;
            }
        }

        public static void Cancel()
        {
            if (tokenSource2 != null)
            {
                tokenSource2.Cancel();
            }
        }

        /// <summary>
        /// The continuation runs whether the work succeeds, faults or is cancelled, so
        /// completedUIWork must inspect the task for exceptions. FromCurrentSynchronizationContext
        /// throws if the calling thread has no synchronization context, so call these from the UI
        /// thread.
        /// </summary>
        public static Task ExecuteAsync(Action work, Action<Task> completedUIWork)
        {
            Task task = new Task(work);
            if (completedUIWork != null)
            {
                // If the constructing thread has a SynchronizationContext, 
                // this should include it in the scheduler to ensures any 
                // continuation task executes on the UI thread.
                task.ContinueWith(completedUIWork, TaskScheduler.FromCurrentSynchronizationContext());
            }
            task.Start();
            return task;
        }

        public static Task<T> ExecuteAsync<T>(Func<T> work, Action<Task<T>> completedUIWork)
        {
            Task<T> task = new Task<T>(work);
            if (completedUIWork != null)
            {
                // If the constructing thread has a SynchronizationContext, 
                // this should include it in the scheduler to ensures any 
                // continuation task executes on the UI thread.
                task.ContinueWith(completedUIWork, TaskScheduler.FromCurrentSynchronizationContext());
            }
            task.Start();
            return task;
        }

        public static Task ExecuteAsyncWitchCancellation(Action<CancellationToken> work, Action<Task> completedUIWork)
        {
            // The token is fetched when the task is created, before the task body starts.
            CancellationToken token = CancellationToken;
            Task task = new Task(() => work(token));
            if (completedUIWork != null)
            {
                // If the constructing thread has a SynchronizationContext, 
                // this should include it in the scheduler to ensures any 
                // continuation task executes on the UI thread.
                task.ContinueWith(completedUIWork, TaskScheduler.FromCurrentSynchronizationContext());
            }
            task.Start();
            return task;
        }

        public static Task<T> ExecuteAsyncWitchCancellation<T>(
            Func<CancellationToken, T> work, Action<Task<T>> completedUIWork)
        {
            CancellationToken token = CancellationToken;
            Task<T> task = new Task<T>(() => work(token));
            if (completedUIWork != null)
            {
                // If the constructing thread has a SynchronizationContext, 
                // this should include it in the scheduler to ensures any 
                // continuation task executes on the UI thread.
                task.ContinueWith(completedUIWork, TaskScheduler.FromCurrentSynchronizationContext());
            }
            task.Start();
            return task;
        }

        /// <summary>
        /// Runs action up to retryCount times, internalDelayMs apart, until it returns without an
        /// exception and checkSuccess (if given) accepts its result; then returns that result.
        /// Throws an exception with the message onError (the last failure inside) when no trial
        /// succeeds.
        /// </summary>
        public static T TryAndCatchWhile<T>(Func<T> action, int retryCount = 3, string onError = null,
            int internalDelayMs = 1000, Func<T, bool> checkSuccess = null)
        {
            return TryAndCatchWhileAsync(CancellationToken.None, () => Task.FromResult(action()), retryCount, onError,
                internalDelayMs, checkSuccess).GetAwaiter().GetResult();
        }

        public static async Task<T> TryAndCatchWhileAsync<T>(CancellationToken ct, Func<Task<T>> action,
            int retryCount = 3, string onError = null, int internalDelayMs = 1000, Func<T, bool> checkSuccess = null)
        {
            Exception exception = null;
            for (var trial = 0; trial < retryCount; trial++)
            {
                ct.ThrowIfCancellationRequested();
                if (trial > 0)
                    await Task.Delay(internalDelayMs, ct).ConfigureAwait(false);
                try
                {
                    var result = await action().ConfigureAwait(false);
                    if (checkSuccess == null || checkSuccess(result))
                        return result;
                    exception = null;
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }
            throw new Exception((onError ?? "Repeated call could not be executed.") + " Aborted after " + retryCount + " trials.", exception);
        }
    }
}
