/*
 * Runs the process as a Windows service through Topshelf. It sets up log4net first, so every later
 * step can log, including Topshelf's own activity. It then logs a startup banner with the version,
 * the running account and build info. Topshelf's start and stop are mapped onto
 * cyvivanConnectService, and start hands it a factory that serves embedded resources. The service
 * is installed under a fixed name, with delayed automatic start and a restart-on-failure policy.
 */
using System;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.Logging.Log4Net;
using ServiceStack.VirtualPath;
using Topshelf;
using Topshelf.Log4Net;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect
{
    class Program
    {
        /// <summary>
        /// Assigned in Main right after the log factory is set, so it writes through the log4net
        /// configuration.
        /// </summary>
        static ILog log;

        static void Main(string[] args)
        {
            try
            {
                LogManager.LogFactory = new Log4NetFactory(configureLog4Net: true);

                log = LogManager.GetLogger(typeof(Program));

                // Stays empty when the identity cannot be read, so the banner still prints a User
                // line.
                string username = "";
                try
                {
                    System.Security.Principal.WindowsIdentity ident = System.Security.Principal.WindowsIdentity.GetCurrent();
                    if (ident != null)
                        username = ident.Name;
                }
                catch (Exception ex)
                {
                    log.Warn($"Cannot retrieve username!", ex);
                }

                log.Info($"cyvivan.Connect starting up...");
                log.Info($"Version:\t{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}");
                log.Info($"User:\t\t{username}");
                log.Info($"Git-Commit:\t{BuildData.GitCommitHash}");
                log.Info($"Git-Tag:\t{BuildData.GitTag}");

                // Blocks for the whole service lifetime; the line after it runs only once Topshelf
                // returns.
                HostFactory.Run(x =>                                 
                {
                    // Use log4net for Topshelf system activities too
                    x.UseLog4Net();

                    x.Service<cyvivanConnectService>(s =>                        
                    {
                        s.ConstructUsing(name => new cyvivanConnectService());     
                        // Embedded resources are served from the assembly holding
                        // cyvivanConnectAppHostExtensions.
                        s.WhenStarted(tc => tc.Start(resourcePathProviderFactory: (appHost) => new ResourceVirtualPathProvider(appHost, typeof(cyvivanConnectAppHostExtensions))));
                        s.WhenStopped(tc => tc.Stop());                       
                    });
                    x.SetDescription("cyvivan.Connect - Kommunikationsdienst zwischen Kursverwaltungsprogramm und Homepage"); 

                    // The same name serves as both display name and service name, so the two agree
                    // in the service manager.
                    string serviceName = ProcessHelper.GetDefaultServiceName();

                    x.SetDisplayName(serviceName);
                    x.SetServiceName(serviceName);       
                    x.StartAutomaticallyDelayed();
                    // On each of the first three failures the service restarts after one minute;
                    // the failure count resets after a day.
                    x.EnableServiceRecovery(rc =>
                    {
                        rc.RestartService(delayInMinutes: 1);
                        rc.RestartService(delayInMinutes: 1);
                        rc.RestartService(delayInMinutes: 1);
                        rc.SetResetPeriod(days: 1);
                    });

                });

                log.Info("Service ending.");
            }
            catch (Exception ex)
            {
                log.Info( $"Unexpected top level exception: {ex.Message}", ex);
            }
        }
    }
}
