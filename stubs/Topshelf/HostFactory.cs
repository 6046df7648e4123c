// Stand-in for Topshelf: runs the configured service as a console program (construct, start,
// wait for Ctrl+C or SIGTERM, stop). Installing it as a Windows service and recovery are not
// done here; their settings are kept only.
using System;
using System.Threading;

namespace Topshelf
{
    public static class HostFactory
    {
        /// <summary>Blocks until the service has been started and, on Ctrl+C or SIGTERM, stopped.</summary>
        public static void Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            host.Run();
        }
    }

    public class HostConfigurator
    {
        private Action _run;

        public string Description { get; private set; }
        public string DisplayName { get; private set; }
        public string ServiceName { get; private set; }
        public bool StartsAutomaticallyDelayed { get; private set; }

        /// <summary>Where the host writes what it does (the console unless UseLog4Net).</summary>
        public Action<string> Log { get; set; } = Console.WriteLine;

        public void SetDescription(string description) => Description = description;
        public void SetDisplayName(string name) => DisplayName = name;
        public void SetServiceName(string name) => ServiceName = name;
        public void StartAutomaticallyDelayed() => StartsAutomaticallyDelayed = true;

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) => configure(new ServiceRecoveryConfigurator());

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            _run = () => RunService(service);
        }

        internal void Run()
        {
            if (_run == null)
                throw new InvalidOperationException("No service was configured.");
            _run();
        }

        private void RunService<T>(ServiceConfigurator<T> config) where T : class
        {
            var name = ServiceName ?? typeof(T).Name;
            var service = config.Factory(name);
            Log($"Starting {name}");
            try
            {
                config.Start(service);
            }
            catch (Exception ex)
            {
                Log($"{name} failed to start: {ex.Message}");
                Environment.ExitCode = 1;
                return;
            }
            Log($"{name} started; Ctrl+C or SIGTERM stops it.");
            StopSignal.Wait();
            Log($"Stopping {name}");
            config.Stop(service);
            Log($"{name} stopped.");
        }
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal Func<string, T> Factory;
        internal Action<T> Start = s => { };
        internal Action<T> Stop = s => { };

        /// <summary>The factory gets the service name.</summary>
        public void ConstructUsing(Func<string, T> factory) => Factory = factory;
        public void WhenStarted(Action<T> start) => Start = start;
        public void WhenStopped(Action<T> stop) => Stop = stop;
    }

    /// <summary>Windows service recovery options; a console run has no use for them.</summary>
    public class ServiceRecoveryConfigurator
    {
        public int RestartCount { get; private set; }
        public int ResetPeriodDays { get; private set; }

        public void RestartService(int delayInMinutes) => RestartCount++;
        public void SetResetPeriod(int days) => ResetPeriodDays = days;
    }

    /// <summary>
    /// Waits for Ctrl+C or SIGTERM. On Mono SIGTERM ends the process without notice, so both
    /// signals are caught there through Mono.Posix's UnixSignal (loaded by name, it is Mono's own).
    /// </summary>
    internal static class StopSignal
    {
        public static void Wait()
        {
            var unixSignal = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            var signum = Type.GetType("Mono.Unix.Native.Signum, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (Type.GetType("Mono.Runtime") != null && unixSignal != null && signum != null)
            {
                var signals = Array.CreateInstance(unixSignal, 2);
                signals.SetValue(Activator.CreateInstance(unixSignal, Enum.Parse(signum, "SIGINT")), 0);
                signals.SetValue(Activator.CreateInstance(unixSignal, Enum.Parse(signum, "SIGTERM")), 1);
                unixSignal.GetMethod("WaitAny", new[] { signals.GetType(), typeof(int) }).Invoke(null, new object[] { signals, -1 });
                return;
            }
            using (var stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
        }
    }
}

namespace Topshelf.Log4Net
{
    public static class Log4NetConfigurationExtensions
    {
        /// <summary>The host writes what it does through log4net (logger "Topshelf").</summary>
        public static void UseLog4Net(this HostConfigurator configurator)
        {
            var log = log4net.LogManager.GetLogger("Topshelf");
            configurator.Log = message => log.Info(message);
        }
    }
}
