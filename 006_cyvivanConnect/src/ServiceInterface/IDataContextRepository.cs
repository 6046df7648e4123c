/*
 * Declares three things: building a mail context from notification content, building a
 * waiting-list notification context, and validating a DynamicMailContext with a named validation
 * script.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IDataContextRepository
    {
        IMailContext Get(IOrmLiteDbContext dbContext, INotificationContent email);
        WaitingListNotificationContext GetWaitingListUpgradeContext(IOrmLiteDbContext dbContext, WaitingListNotificationContext item);
        ValidationResult ValidateDynamicMailContext(IOrmLiteDbContext dbContext, DynamicMailContext ctx, string validationScriptName);
    }
}
