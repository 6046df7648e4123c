/*
 * Keeps scheduled jobs in memory and acts as a message source for a polling worker. AddJob
 * registers a job with one or more cron expressions and can move the minute field to a random
 * value. Each GetMessages call yields the message of every job that is due and moves that job's
 * next run time forward. Responses, retries and acknowledgements are not supported, so each
 * yielded message is handled once per due time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ServiceStack.Messaging;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceInterface;
using System;
using System.Text.RegularExpressions;

namespace cyvivan.Connect.MessageService
{
    public class CronJobRepository : IMessageClient<IMessage>
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(CronJobRepository));
        private const string CRON_JOB_REGEX = @"(\*|[0-5]?[0-9]|\*\/[0-9]+)\s+(\*|1?[0-9]|2[0-3]|\*\/[0-9]+)\s+(\*|[1-2]?[0-9]|3[0-1]|\*\/[0-9]+)\s+(\*|[0-9]|1[0-2]|\*\/[0-9]+|jan|feb|mar|apr|may|jun|jul|aug|sep|oct|nov|dec)\s+(\*\/[0-9]+|\*|[0-7]|sun|mon|tue|wed|thu|fri|sat)\s*(\*\/[0-9]+|\*|[0-9]+)?";
        private List<CronScheduleJob> _jobs = new List<CronScheduleJob>();

        public void AddJob(string name, IMessage message, params string[] cronExpressions)
        {
            AddJob(name, message, false, cronExpressions);
        }

        /// <summary>
        /// With randomizeMinutes the expressions are rewritten inside the params array itself. A
        /// caller that passed its own array sees the randomized values afterwards.
        /// </summary>
        public void AddJob(string name, IMessage message, bool randomizeMinutes, params string[] cronExpressions)
        {
            if(randomizeMinutes)
            {
                for(int i =0; i < cronExpressions.Length;i++)
                {
                    s_log.Debug("Randomize cron expression: " + cronExpressions[i]);
                    cronExpressions[i] = RandomizeCronExpr(cronExpressions[i]);
                    s_log.Info("Randomized cron expression: " + cronExpressions[i]);
                }
            }
            var job = new CronScheduleJob(name, message, cronExpressions);
            _jobs.Add(job);
        }

        /// <summary>
        /// Die Minute (über den Wert in der ersten Spalte) eines Cron Jobs wird gemäß der Kundenanforderungen zufällig gesetzt.
        /// </summary>
        /// <param name="cronExpr">Bestimmung Min und Uhrzeit für die Ausführung des CronJobs</param>
        public static string RandomizeCronExpr(string cronExpr)
        {
            // Only the minute group of each match is replaced, and the text before and after it is
            // kept. The group index counts from the start of the input, so the match start is
            // subtracted from it. Example: "30 2 * * *" has group 1 "30" at offset 0 and becomes
            // something like "17 2 * * *". Input that does not match is returned unchanged.
            return Regex.Replace(cronExpr, CRON_JOB_REGEX, (_match) =>
                {
                    var _matchGroup = _match.Groups[1];
                    var _val = RandomHelper.GetInt(0, 59).ToString();
                    return $"{_match.Value.Substring(0, _matchGroup.Index - _match.Index)}{_val}{_match.Value.Substring((_matchGroup.Index - _match.Index) + _matchGroup.Length)}";

                });
        }

        public IEnumerable<IMessage> GetMessages(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // Where is lazy, so due jobs are picked during iteration and the clock is read again
            // for each job. AddJob must not run during enumeration, because the list enumerator
            // would throw.
            foreach(var job in _jobs.Where(x => x.NextExecution <= DateTime.Now))
            {
                if(token.IsCancellationRequested)
                {
                    s_log.Warn("Abort cron job task since cancellation has been requested.");
                    token.ThrowIfCancellationRequested();
                }
                // The finally block runs when the caller resumes or disposes the enumerator. The
                // job is therefore rescheduled even if the consumer stops after taking this
                // message.
                try
                {
                    yield return job.Message;
                }
                finally
                {
                    job.EvalNextExecutionTime(DateTime.Now);
                }
            }
            if (token.IsCancellationRequested)
            {
                s_log.Debug("Abort cron job task since cancellation has been requested.");
                token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Cron messages have no sender to reply to, so responses and retries are refused, and Ack
        /// and Nack do nothing.
        /// </summary>
        public bool CanSendResponse(IMessage request, object response)
        {
            return false;
        }

        public void SendResponse(IMessage request, object response)
        {

        }

        public bool AllowRetrials(IMessage request)
        {
            return false;
        }

        public void Ack(IMessage message)
        {
            
        }

        public void Nack(IMessage message)
        {
   
        }
    }
}
