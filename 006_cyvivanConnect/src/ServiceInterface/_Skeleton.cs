// TEMPORARY skeleton declarations (integration branch only): each entry is replaced by the real class.
using System;
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.Web;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract class ServiceBase : Service
    {
        protected virtual void Dispose(bool disposing) { }
        public IOrmLiteDbContext DbContext => throw new NotImplementedException();
        protected ServiceStack.Logging.ILog log => throw new NotImplementedException();
        public cyvivanConnectState State => throw new NotImplementedException();
        public INotificationManager NotificationManager => throw new NotImplementedException();
        public IConfigurationManager ConfigurationManager => throw new NotImplementedException();
        public SessionData Session => throw new NotImplementedException();
        public const string UPDATER_PATH = "";
    }
    public class RequireDbFilterAttribute : RequestFilterAttribute { public override void Execute(IRequest req, IResponse res, object requestDto) => throw new NotImplementedException(); }
    public class WaitForDbRequestFilterAttribute : RequestFilterAttribute { public override void Execute(IRequest req, IResponse res, object requestDto) => throw new NotImplementedException(); }
    public class LogRequestAttribute : RequestFilterAttribute { public bool Force { get; set; } public override void Execute(IRequest req, IResponse res, object requestDto) => throw new NotImplementedException(); }
    public class AuthenticateUserAccountAttribute : RequestFilterAttribute
    {
        public AuthenticateUserAccountAttribute(bool isOptional = false, params UserAccountRole[] roles) { } public bool RequireMfaAuthentication { get; set; } public bool AllowAccessByToken { get; set; } public bool RequireAdmin { get; set; }
        public override void Execute(IRequest req, IResponse res, object requestDto) => throw new NotImplementedException();
    }
    public class ReportData { }
    public abstract class TemplateContainerBase { }
    public class SqlCommandContainer : TemplateContainerBase { }
    public class EmailTemplateContainer : TemplateContainerBase { }
    public class WatchedTemplateFolder { }
    public class TemplateCache<T> { }
    public class DynamicMailContext : MailContextBase { }
    public class StopWatchContext : IDisposable { public void Dispose() { } }
    public class DbContextFactory { }
    public class WaitingListNotiticationContainer { }
    public class PersData { }
    public class PersData2 { }
    public class GsData { }
    public class ParsedQRCode { }
    public class ConnectionStateChangedEventArgs : EventArgs { }
    public class ListLabel { } public class LlProject { } public class VariableCollection { } public enum LlExportTarget { Pdf, Excel, Rtf, Undefined }
    public static class ScriptHelper { public interface ICustomCourseProcessor { } public interface ICustomCancellationTermsProcessor { } public interface ICustomSettingsPostProcessor { } }
}
namespace cyvivan.Connect.ServiceInterface.Migrations { public static class SqlMigrationRunner { } }
