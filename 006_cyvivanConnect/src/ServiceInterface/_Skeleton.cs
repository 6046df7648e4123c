// TEMPORARY skeleton declarations (integration branch only): each entry is replaced by the real class.
using System;
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.Web;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public class ReportData { }
    public abstract class TemplateContainerBase { }
    public class SqlCommandContainer : TemplateContainerBase { }
    public class EmailTemplateContainer : TemplateContainerBase { }
    public class WatchedTemplateFolder { }
    public class TemplateCache<T> { }
    public class SearchHelper { }
    public class DynamicMailContext : MailContextBase { }
    public class PromotionUsageRepository { }
    public class PromotionRepository { }
    public class BulkNotificationService { }
    public class PushNotificationService { }
    public class TmpIdsRepository { }
    public class MoodleHelper { }
    public class WaitingListNotiticationContainer { }
    public class OrderDetailInfo<TOrder, TOrderDetail, TAttendant> { }
    public class ItemStates { }
    public class InternalRegistration { }
    public class ImageExportContext { }
    public class ContactExportContext { }
    public abstract class CachedRepositoryBase { }
    public class ListLabel { } public class LlProject { } public class VariableCollection { } public enum LlExportTarget { Pdf, Excel, Rtf, Undefined }
}
namespace cyvivan.Connect.ServiceInterface.Migrations { public static class SqlMigrationRunner { } }
namespace cyvivan.Connect.ServiceModel { public static class ListExtensions { } }
