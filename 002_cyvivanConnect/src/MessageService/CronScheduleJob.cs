/*
 * Works out when a job runs next from its cron expressions, using NCrontab. The earliest next
 * occurrence across all expressions wins, and an optional minimum delay can push it later. The
 * constructor applies a start-up delay, so a new job never fires before that delay has passed.
 * CronJobRepository reads NextExecution and calls EvalNextExecutionTime after each run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ServiceStack.Messaging;
using NCrontab;
using cyvivan.Connect.ServiceInterface;
using ServiceStack.Logging;

namespace cyvivan.Connect.MessageService
{
    public class CronScheduleJob
    {
        private ILog log = LogManager.GetLogger(typeof(CronScheduleJob));

        public IMessage Message { get; private set; }

        public string Name { get; private set; }

        public DateTime NextExecution { get; private set; }

        private List<string> _chronExpressions = new List<string>();

        public CronScheduleJob(string name, IMessage message, params string[] cronExpressions)
        {
            if (cronExpressions.Length == 0)
                throw new ArgumentException("Specify at least one cron job expression.");
            this.Name = name;
            this.Message = message;
            foreach (var chronExpr in cronExpressions)
            {
                _chronExpressions.Add(chronExpr);
            }

            // The first run is at least 15 seconds away under a debugger and at least 10 minutes
            // away otherwise.
            if (ProcessHelper.IsDebugging())
            {
                EvalNextExecutionTime(DateTime.Now, TimeSpan.FromSeconds(15));
            }
            else
            {
                EvalNextExecutionTime(DateTime.Now, TimeSpan.FromMinutes(10));
            }

        }

        public void EvalNextExecutionTime(DateTime now, TimeSpan? delayExecution = null)
        {
            if (_chronExpressions.Count == 0)
            {
                NextExecution = DateTime.MaxValue;
            }
            else
            {
                // Expressions are parsed on every call, so an invalid expression already throws
                // here during the constructor.
                var nextOccurrences = from expr in _chronExpressions select CrontabSchedule.Parse(expr).GetNextOccurrence(now);
                var newNextExecution = nextOccurrences.Min();
                // The delay is added to the current clock, not to now. Example: at 08:00 with a
                // 10-minute delay, a next occurrence of 08:01 becomes 08:10, while 08:30 stays
                // 08:30.
                if(delayExecution.HasValue && delayExecution.HasValue)
                {
                    if(DateTime.Now.Add(delayExecution.Value) > newNextExecution)
                    {
                        NextExecution = DateTime.Now.Add(delayExecution.Value);
                        log.DebugFormat("Next execution of job '{0}' delayed to '{1}'", this.Name, NextExecution);
                        return;
                    }
                        
                }
                NextExecution = newNextExecution;
                log.DebugFormat("Next execution of job '{0}' scheduled at '{1}'", this.Name, NextExecution);
            }
        }

        public override string ToString()
        {
            return $"{Name}. Next Execution: {NextExecution}";
        }
    }
}
