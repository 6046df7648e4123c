/*
 * Declares order storage and queries over a database context, built around InternalOrder. Lookups
 * take LINQ expression filters. History queries take optional date bounds and limits. A separate
 * group of members covers portal orders and portal registrations, including importing them and
 * marking exports. GetOrder returns one order and GetOrders returns a list for the same filter
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IOrderRepository
    {
        /// <summary>
        /// The filter is an expression tree rather than a compiled delegate, so an implementation
        /// can inspect it instead of only invoking it.
        /// </summary>
        InternalOrder GetOrder(IOrmLiteDbContext dbContext, Expression<Func<InternalOrder, bool>> filter);
        List<InternalOrder> GetOrders(IOrmLiteDbContext dbContext, Expression<Func<InternalOrder, bool>> filter);
        List<OrderStats> GetOrderStats(IOrmLiteDbContext dbContext, DateTime? fromDate, DateTime? toDate);
        /// <summary>
        /// The date bounds and the limit are nullable, and the full user account is passed next to
        /// its id.
        /// </summary>
        List<InternalOrder> GetOrderHistory(IOrmLiteDbContext dbContext, GlobalId userAccountId, DateTime? from, DateTime? to, int? limit, bool suprressOfflineOrders, UserAccount userAccount);
        /// <summary>
        /// Takes the whole request object plus the user account instead of separate filter values.
        /// </summary>
        List<OrderDetail> GetOrderDetailsHistory(IOrmLiteDbContext dbContext, GetUserAccountOrderDetailsHistory request, UserAccount userAccount);
        /// <summary>
        /// Takes a list of orders and returns nothing.
        /// </summary>
        void LoadCancellationTerms(IOrmLiteDbContext dbContext, List<InternalOrder> orders);
        /// <summary>
        /// Keyed by a numeric internal registration id rather than a GlobalId.
        /// </summary>
        InternalOrder GetVirtualOrder(IOrmLiteDbContext dbContext, long internalRegistrationId);
        InternalOrder CreatePreFilledOrder(IOrmLiteDbContext dbContext, CreatePreFilledOrder request);
        void SaveOrder(IOrmLiteDbContext dbContext, InternalOrder order);
        void SaveProtocol(IOrmLiteDbContext dbContext, InternalOrder order);
        /// <summary>
        /// Takes collections of course ids and person ids at once and returns one response for
        /// them.
        /// </summary>
        GetRegistrationStatusResponse GetRegistrationStatus(IOrmLiteDbContext dbContext, IEnumerable<GlobalId> courseIds, IEnumerable<GlobalId> personIds);
        /// <summary>
        /// Takes a user account id and an int registration id and returns a yes or no answer.
        /// </summary>
        bool CanAccessRegistration(IOrmLiteDbContext dbContext, GlobalId userAccountId, int registrationId);
        /// <summary>
        /// Takes a list of orders and one parent order id. isGuest defaults to false.
        /// </summary>
        void SavePortalOrders(IOrmLiteDbContext dbContext, List<InternalOrder> order, string parentOrderId, bool isGuest = false);
        Dictionary<string, List<string>> GetPortalOrderHistory(IOrmLiteDbContext dbContext, GlobalId userId);
        List<PortalRegistration> GetAllPortalRegistrations(IOrmLiteDbContext dbContext);
        /// <summary>
        /// Returns a bool for the whole list of registrations.
        /// </summary>
        bool ImportPortalRegistrations(IOrmLiteDbContext dbContext, List<PortalRegistration> portalRegistrations);
        /// <summary>
        /// Takes the long ids of the registrations to mark, as named by successfulImportedRegIds.
        /// </summary>
        void MarkPortalRegistrationExports(IOrmLiteDbContext dbContext, List<long> successfulImportedRegIds);
        void SaveCmxPortalRegistrations(IOrmLiteDbContext dbContext, List<InternalOrder> internalOrders);
        /// <summary>
        /// Filters on InternalPortalOrder but returns a list of Order.
        /// </summary>
        List<Order> GetPortalOrders(IOrmLiteDbContext dbContext, Expression<Func<InternalPortalOrder, bool>> filter);
    }
}
