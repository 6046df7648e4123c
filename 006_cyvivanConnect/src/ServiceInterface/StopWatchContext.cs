using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// A named stopwatch that records laps: Measure(label) stores the time since the previous lap
    /// and starts the next one. Contexts nest per async flow: MeasureGlobal records a lap on the
    /// innermost open context, and a disposed context adds its results to the enclosing one.
    /// </summary>
    public class StopWatchContext : IDisposable
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(StopWatchContext));
        private static readonly AsyncLocal<StopWatchContext> s_current = new AsyncLocal<StopWatchContext>();

        private readonly string _name;
        private readonly StopWatchContext _parent;
        private readonly DateTime _startDate = DateTime.Now;
        private readonly Stopwatch _total = Stopwatch.StartNew();
        private readonly List<QueryExecutionStats> _laps = new List<QueryExecutionStats>();
        private DateTime _lapStartDate;
        private long _lapStartMs;
        private bool _disposed;

        public StopWatchContext(string name)
        {
            _name = name;
            _lapStartDate = _startDate;
            _parent = s_current.Value;
            s_current.Value = this;
        }

        public void Measure(string label, bool writeToDebugLog = false)
        {
            var now = _total.ElapsedMilliseconds;
            var lap = new QueryExecutionStats { QueryName = label, DurationMs = now - _lapStartMs, StartDate = _lapStartDate };
            lock (_laps)
                _laps.Add(lap);
            if (writeToDebugLog)
                s_log.Debug($"{_name} - {label}: {lap.DurationMs} ms");
            _lapStartMs = now;
            _lapStartDate = DateTime.Now;
        }

        /// <summary>Records a lap on the innermost open context, if any.</summary>
        public static void MeasureGlobal(string label)
        {
            s_current.Value?.Measure(label);
        }

        public QueryExecutionStats GetResults()
        {
            var stats = new QueryExecutionStats { QueryName = _name, DurationMs = _total.ElapsedMilliseconds, StartDate = _startDate };
            lock (_laps)
                _laps.ForEach(stats.AddSubStats);
            return stats;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _total.Stop();
            if (s_current.Value == this)
                s_current.Value = _parent;
            if (_parent != null)
                lock (_parent._laps)
                    _parent._laps.Add(GetResults());
        }
    }
}
