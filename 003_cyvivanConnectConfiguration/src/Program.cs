using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration
{
    /// <summary>
    /// Configures logging, global exception logging and the type descriptors for the property grid
    /// before showing the main form.
    /// </summary>
    internal static class Program
    {
        private static ILog log;

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            //The Configure method reads the application configuration
            //file (App.config) that contains our log4net settings
            XmlConfigurator.Configure();
            //Get our logger object.  The convention is to make the logger name
            //the name of the class it's used in.
            log = LogManager.GetLogger(typeof(Program));

            //Now log a message
            log.Debug("Starting...");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Covers exceptions on non-UI threads; this handler only logs, it does not keep the
            // process alive.
            AppDomain.CurrentDomain.UnhandledException +=
                (sender, args) => HandleUnhandledException(args.ExceptionObject as Exception);

            // Exceptions on the UI thread come here instead, so the application keeps running
            // after they are logged.
            Application.ThreadException +=
                (sender, args) => HandleUnhandledException(args.Exception);

            Licensing.RegisterLicense("YOUR_SERVICESTACK_LICENSE_KEY");
            // These providers must be registered before the form is created, so the grid reads the
            // display attributes from the annotated metadata classes instead of the plain model
            // types.
            TypeDescriptor.AddProviderTransparent(
                new AssociatedMetadataTypeTypeDescriptionProvider(typeof(Folder),
                    typeof(AnnotatedOptions.AnnotatedFolder)), typeof(Folder));
            TypeDescriptor.AddProviderTransparent(
                new AssociatedMetadataTypeTypeDescriptionProvider(typeof(SepaMandateFieldMapping),
                    typeof(AnnotatedOptions.AnnotatedSepaMandateFieldMapping)), typeof(SepaMandateFieldMapping));
            TypeDescriptor.AddProviderTransparent(
                new AssociatedMetadataTypeTypeDescriptionProvider(typeof(MailNotificationRecipient),
                    typeof(AnnotatedOptions.AnnotatedMailNotificationRecipient)), typeof(MailNotificationRecipient));

            Application.Run(new Main());
            log.Debug("Ending...");
        }

        private static void HandleUnhandledException(Exception e)
        {
            log.Fatal("Unhandled Exception", e);
        }
    }
}
