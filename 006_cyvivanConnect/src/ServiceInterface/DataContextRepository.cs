using System;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.Text;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Hook of a customer script (C# script template, e.g. "03-BulkValidation_WaitingListUpgrade")
    /// that decides whether a bulk mail is sent for one data context.
    /// </summary>
    public interface ICustomMailContextValidator
    {
        ValidationResult Validate(IOrmLiteDbContext dbContext, DynamicMailContext ctx);
    }

    /// <summary>
    /// Turns a queued notification back into its mail context: the stored data context is read as
    /// its DataContextType, its send condition checked against the order as it is now, and the
    /// institution and mail settings filled in.
    /// </summary>
    public class DataContextRepository : IDataContextRepository
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(DataContextRepository));

        private readonly IConfigurationManager _configManager;
        private readonly IOrderRepository _orderRepository;
        private readonly IUserAccountRepository _userAccountRepository;
        private readonly ICourseRepository _courseRepository;

        public DataContextRepository(IConfigurationManager configManager, IOrderRepository orderRepository, IUserAccountRepository userAccountRepository, ICourseRepository courseRepository)
        {
            _configManager = configManager;
            _orderRepository = orderRepository;
            _userAccountRepository = userAccountRepository;
            _courseRepository = courseRepository;
        }

        public IMailContext Get(IOrmLiteDbContext dbContext, INotificationContent email)
        {
            var ctx = ToMailContext(email.DataContext, email.DataContextType);
            if (ctx == null)
                throw new ArgumentException($"Mail '{email.TemplateName}' ({email.Id}) has no mail data context.");

            CheckCondition(dbContext, email, ctx);

            ctx.MessageId = email.Id;
            ctx.Internal |= email.Internal;
            if (ctx.Institution == null)
                ctx.Institution = _configManager.Institution;

            var defaults = _configManager.CreateMailSettings();
            if (ctx.Settings == null)
            {
                ctx.Settings = defaults;
            }
            else
            {
                ctx.Settings.ActionUrls = ctx.Settings.ActionUrls ?? defaults.ActionUrls;
                ctx.Settings.TargetSystem = ctx.Settings.TargetSystem ?? defaults.TargetSystem;
                ctx.Settings.TemplateHints = ctx.Settings.TemplateHints ?? defaults.TemplateHints;
            }

            (ctx as ICanSetUserAccount)?.SetUserAccount();
            return ctx;
        }

        /// <summary>
        /// Completes a waiting list notification (course, url and the order's id) with the order as
        /// it is now and its recipient.
        /// </summary>
        public WaitingListNotificationContext GetWaitingListUpgradeContext(IOrmLiteDbContext dbContext, WaitingListNotificationContext item)
        {
            var orderId = item?.Order?.Id ?? 0;
            var order = LoadOrder(dbContext, orderId, true)
                        ?? throw new NotFoundException($"Order {orderId} of the waiting list notification could not be found.");

            item.Order = order;
            item.MailTo = order.GetConfirmationMailRecipient(_configManager.Settings.NotificationOptions).Item1;
            item.Institution = item.Institution ?? _configManager.Institution;
            item.Settings = item.Settings ?? _configManager.CreateMailSettings();
            return item;
        }

        /// <summary>
        /// Runs the named customer script; a script that is missing or does not compile to a
        /// validator lets no mail through.
        /// </summary>
        public ValidationResult ValidateDynamicMailContext(IOrmLiteDbContext dbContext, DynamicMailContext ctx, string validationScriptName)
        {
            var validator = _configManager.GetCompiledScript<ICustomMailContextValidator>(validationScriptName);
            if (validator == null)
                return new ValidationResult(false, $"Validation script '{validationScriptName}' not found or not compiled.");

            return validator.Validate(dbContext, ctx) ?? ValidationResult.ValidResult;
        }

        private void CheckCondition(IOrmLiteDbContext dbContext, INotificationContent email, IMailContext ctx)
        {
            switch (email.Condition)
            {
                case SendCondition.HasOutstandingPayments:
                {
                    var order = LoadOrder(dbContext, email.DataContextId, false);
                    if (order != null && !order.HasPendingEpayment)
                        throw new MailNoLongerRequiredException($"Mail '{email.TemplateName}' not sent: order {email.DataContextId} has no outstanding payment any more.");
                    break;
                }
                case SendCondition.OrderUnchanged:
                {
                    var queued = (ctx as IHasOrderContext)?.Order;
                    var order = LoadOrder(dbContext, email.DataContextId, false);
                    if (order == null || queued == null || order.BookingStatus != queued.BookingStatus || order.PaymentStatus != queued.PaymentStatus)
                        throw new MailNoLongerRequiredException($"Mail '{email.TemplateName}' not sent: order {email.DataContextId} has changed.");
                    break;
                }
            }
        }

        private InternalOrder LoadOrder(IOrmLiteDbContext dbContext, long orderId, bool withDetails)
        {
            var order = _orderRepository.GetOrder(dbContext, x => x.Id == orderId);
            if (withDetails && order != null && !order.UserAccountId.IsEmpty())
            {
                order.UserAccount = _userAccountRepository.GetUserAccountById(dbContext, order.UserAccountId);
                _courseRepository.LoadCourseDetails(dbContext, order);
                order.SetUserAccount();
                order.ComputeTotalFees();
            }
            return order;
        }

        /// <summary>
        /// A queued context comes back from the database as JSV text (or as a loosely typed
        /// object); it is read again as the type it was queued with.
        /// </summary>
        private static IMailContext ToMailContext(object dataContext, Type dataContextType)
        {
            if (dataContext == null)
                return null;
            if (dataContext is IMailContext mailContext && (dataContextType == null || dataContextType.IsInstanceOfType(mailContext)))
                return mailContext;
            if (dataContextType == null)
                throw new ArgumentException("The type of the mail data context is missing.");

            var text = dataContext as string ?? TypeSerializer.SerializeToString(dataContext, dataContext.GetType());
            s_log.Debug($"Reading mail data context as {dataContextType.Name}.");
            return (IMailContext)TypeSerializer.DeserializeFromString(text, dataContextType);
        }
    }
}
