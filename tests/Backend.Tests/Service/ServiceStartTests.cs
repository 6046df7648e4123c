/*
 * Checks that a config file rewritten by the settings editor's save button still lets the service
 * start and answer requests. The test builds a config in a fresh temp folder and adds an
 * HttpListenTo entry. It lets the Main form save the file from the working directory. It then
 * reads the service's URL in a second AppDomain that uses that file as its program config. Finally
 * it starts a test host on that URL and calls Ping over HTTP. The working directory is
 * process-wide state, so it is restored after the save and again in the outer finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Linq;
using cyvivan.Connect;
using cyvivan.Connect.Configuration;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using Xunit;

namespace Backend.Tests.Service
{
    /// <summary>The service's start on the cyvivan.Connect.exe.config that the settings editor saved.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class ServiceStartTests
    {
        /// <summary>The service's own start (up to the licence check) in a domain whose program config is the given file.</summary>
        public sealed class ServiceStart : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the second AppDomain, so the service reads the config given to that
            /// domain. Start is expected to end with LicenseException, and Url is read afterwards.
            /// Only the string crosses back to the caller.
            /// </summary>
            public string Url()
            {
                var service = new cyvivanConnectService();
                Assert.Throws<LicenseException>(() => service.Start());
                return service.Url;
            }
        }

        [Fact]
        public void ConfigSavedByTheSettingsEditorStartsTheService()
        {
            // A GUID-named folder keeps runs apart. The file carries the executable's config name
            // so that it can be found as the program config.
            var dir = Path.Combine(Path.GetTempPath(), "cyvivan.Connect-" + Guid.NewGuid().ToString("N"));
            var config = Path.Combine(dir, "cyvivan.Connect.exe.config");
            var oldDirectory = Environment.CurrentDirectory;
            Directory.CreateDirectory(dir);
            try
            {
                // The same url goes into HttpListenTo and into the Ping request. The Ping only
                // succeeds if the URL the service reports came from the saved file.
                var url = $"http://127.0.0.1:{ServiceHostTests.FreePort()}";
                // WriteConfig returns a file elsewhere; moving it gives the generated settings the
                // expected name inside dir.
                File.Move(ServiceHostTests.WriteConfig(ServiceHostTests.CreateSettings(TestDatabases.CreatePrivoria("service_start"))), config);
                var file = XDocument.Load(config);
                // Assumes the generated file has an appSettings element under its root;
                // Root.Element would otherwise return null and Add would throw.
                file.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "HttpListenTo"), new XAttribute("value", url)));
                file.Save(config);
                // "Speichern" in the settings editor, which reads and writes the file of the working directory.
                Environment.CurrentDirectory = dir;
                using (var form = new Main())
                {
                    form.Show();
                    // Processes pending window messages so the shown form is set up before its
                    // save button is clicked.
                    Application.DoEvents();
                    ((Button)form.Controls.Find("btnSave", true).Single()).PerformClick();
                }
                // Restored before the domain and host are created so they do not depend on dir
                // being current; the outer finally covers the case where the save throws.
                Environment.CurrentDirectory = oldDirectory;

                // ApplicationBase points at the test's own folder so ServiceStart's assembly loads
                // in the new domain. ConfigurationFile makes that domain read the saved file
                // instead of the test runner's config.
                var domain = AppDomain.CreateDomain("service", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                string started;
                try
                {
                    started = ((ServiceStart)domain.CreateInstanceAndUnwrap(typeof(ServiceStart).Assembly.FullName, typeof(ServiceStart).FullName)).Url();
                }
                finally
                {
                    // Unloading in finally also runs when the assertion inside Url fails.
                    AppDomain.Unload(domain);
                }
                using (var host = new ServiceHostTests.TestServiceHost(config, enableMq: false))
                {
                    try
                    {
                        host.Init();
                        // The host listens on the URL the service itself produced, not on the url
                        // variable.
                        host.Start(started);
                        using (var client = new WebClient())
                            Assert.Equal("Pong", client.DownloadString(url + "/json/reply/Ping").FromJson<PingResponse>().Message);
                    }
                    finally
                    {
                        host.Stop();
                    }
                }
            }
            finally
            {
                Environment.CurrentDirectory = oldDirectory;
                // Deletes the folder with the config and anything the save wrote; the current
                // directory has already left dir.
                Directory.Delete(dir, true);
            }
        }
    }
}
