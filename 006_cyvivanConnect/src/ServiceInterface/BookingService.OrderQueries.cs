/*
 * Handles incoming e-payments and the read-only order queries. ProcessPaymentRequest uses the
 * static s_pendingPayments map so that only one payment per order is processed at a time. It then
 * waits, through TryWaitForOrder, while the order is still listed in s_pendingOrders. After that
 * it loads the order and either rejects the payment, creates a new booking from the order, or
 * accepts the payment on the existing order. A payment that arrives too early is queued once for a
 * later retry. The query endpoints load orders, attach course details, user accounts and persons,
 * and convert the result with ToOrder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Caching;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface.Localization;
using ServiceStack.Messaging;

namespace cyvivan.Connect.ServiceInterface
{
    public partial class BookingService : ServiceBase
    {
        /// <summary>
        /// All three null checks run before any lock entry is made, so requests that fail them
        /// never touch s_pendingPayments.
        /// </summary>
        private AcceptPaymentResponse ProcessPaymentRequest<TPaymentRequest>(TPaymentRequest request)
            where TPaymentRequest : AcceptPaymentBase
        {
            if (request == null)
            {
                throw new ArgumentException();
            }

            if (request.OrderId == null)
            {
                throw new ArgumentException(Booking.OrderMissingBody, nameof(request.OrderId));
            }

            if (request.Epayment == null)
            {
                throw new ArgumentException(Booking.EpaymentTransactionMissing);
            }

            // This flag tells the finally block whether this call added the entry, so a request
            // rejected as a duplicate does not remove the entry of the request that is still
            // running.
            var added = false;

            try
            {           
                // TryAdd fails when a payment for the same OrderId is already being processed, and
                // the second request then fails with DuplicatePayment.
                if (!s_pendingPayments.TryAdd(request.OrderId, 1))
                {
                    throw new cyvivanConnectException(nameof(ErrorId.DuplicatePayment),
                        $"Payment for order {request.OrderId} is already being processed.");
                }

                added = true;

                // This waits up to 30 seconds while the order itself is still being processed.
                if (!TryWaitForOrder(request))
                {
                    var errorMsg = $"Payment for order {request.OrderId} could not be processed because order is still running. (Problem could be caused by slow-running order.)";

                    // The first failure queues the request with IsRetrial set to true. The retry
                    // is due two minutes before the payment reminder delay, so a delay of 10
                    // minutes gives a retry after 8 minutes. The throw still reports the failure
                    // to the current caller.
                    if (request.IsRetrial != true)
                    {
                        // enqueue the request and try again later, set 'IsRetrial' = true so that it can not happen a second time
                        request.IsRetrial = true;
                        LocalMessageClient.Publish(request, new PulishOptions {AllowRetrials = false, DueDate = DateTime.Now.AddMinutes(GetPaymentReminderDelay() - 2) });
                        
                        throw new cyvivanConnectException(nameof(PublicErrorCode.Timeout), errorMsg + " => Incoming payment was enqueued for later retrial.");
                    }
                    else
                    {
                        // A retry that fails again is not queued a second time and ends with
                        // PaymentRetrial.
                        throw new cyvivanConnectException(nameof(ErrorId.PaymentRetrial), errorMsg);
                    }
                }

                // there is a payment request, so the order is expected to be in the database
                var order = OrderRepository.GetOrder(DbContext, o => o.OrderId == request.OrderId);
                // If the order cannot be found, the same retry rule applies as for the wait
                // timeout, but both outcomes are reported as NotFound.
                if (order == null)
                {
                    var errorMsg = $"Payment for order {request.OrderId} could not be processed because could not be found. (Problem could be caused by slow-running order.)";

                    if (request.IsRetrial != true)
                    {
                        // enqueue the request and try again later, set 'IsRetrial' = true so that it can not happen a second time
                        request.IsRetrial = true;
                        LocalMessageClient.Publish(request, new PulishOptions {AllowRetrials = false, DueDate = DateTime.Now.AddMinutes(GetPaymentReminderDelay() - 2) });
                        
                        throw new cyvivanConnectException(nameof(PublicErrorCode.NotFound), errorMsg + " => Incoming payment was enqueued for later retrial.");
                    }
                    else
                    {
                        throw new cyvivanConnectException(nameof(PublicErrorCode.NotFound), errorMsg);
                    }
                }

                // Fees, the user account and the course details are loaded before the payment is
                // validated, because the rejection notice and the booking paths both use them.
                order.ComputeTotalFees();
                var userAccount = UserAccountRepository.GetUserAccountById(DbContext, order.UserAccountId);
                order.UserAccount = userAccount ?? throw new UserAccountNotFoundException(Booking.UserAccountNotFoundBody.Fmt(order));
                order.SetUserAccount();

                CourseRepo.LoadCourseDetails(DbContext, order, false);

                // A rejected transaction, or one that fails ValidateEpayment, is recorded and
                // saved on the order, and the administrator is notified. The method then returns a
                // response status instead of throwing.
                if (request.Epayment == null || request.Epayment.State == EpaymentTransactionState.Rejected
                    || !ValidateEpayment(request.Epayment, order))
                {
                    // invalid epayment transaction
                    var data = order.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions);
                    order.AddProtocol(Epayment.EpaymentRejectedHeader, Epayment.EpaymentRejectedBody.Fmt(order.Tan), "error.booking.payment.rejected");

                    if (request.Epayment != null)
                    {
                        // The rejected transaction is stored on the order so the saved order keeps
                        // a record of it.
                        order.PaymentDetails.EpaymentTransaction = request.Epayment;
                    }

                    OrderRepository.SaveOrder(DbContext, order);

                    // notify admin
                    var message = new SendEmail
                    {
                        Culture = order.Culture
                            ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                        TemplateName = "epayment_log.tmpl",
                        DataContext = data,
                        DataContextType = typeof(BookingConfirmationMailContext),
                        DataContextId = order.Id
                    };
                    // The administrator is sent the epayment_log template, using the order's
                    // culture or, when it has none, the default culture.
                    NotificationManager.Notify("error.booking.epayment.rejected", message);

                    return new AcceptPaymentResponse
                    {
                        ResponseStatus = order.ToResponseStatus(),
                    };
                }
                else if (request.ConfirmReservation == true
                    || ConfigurationManager.Settings.BookingOptions.EpaymentRequiresReservation)
                {
                    // create immediate booking
                    var newOrder = InternalOrder.Create(userAccount, order.ToOrder(), order.Guest, order.OneWay,
                        order.OrderDetails.Select(x => x.Course).ToArray());
                    foreach (var od in newOrder.GetOrderDetailInfos())
                    {
                        // Every detail is set to book by capacity, and attendants whose
                        // IsValidated is false go to the waiting list.
                        od.OrderDetail.ReservationMode = ReservationMode.Capacity;
                        foreach (var attendant in od.OrderDetail.Attendants.Where(x => x.IsValidated == false))
                        {
                            attendant.RegistrationLevel = RegistrationLevel.WaitingList;
                        }
                    }
                    newOrder.PaymentDetails.PaymentMethod = PaymentMethod.epayment;
                    newOrder.PaymentDetails.EpaymentTransaction = request.Epayment;

                    var updatedOrder = ProcessOrder(newOrder, null, order);
                    return new AcceptPaymentResponse
                    {
                        Order = updatedOrder.Order,
                        ResponseStatus = updatedOrder.ResponseStatus
                    };                    
                }
                else
                {
                    // Booking was already placed at payment only without reservation (in shopping cart)
                    var sendBookingConfirmationAtEpayment = ConfigurationManager.Settings.NotificationOptions.SendBookingConfirmationAtPayment;
                    // If no reservation is needed, the booking already exists, so the payment is
                    // applied to the stored order, which is then saved.
                    AcceptEpayment(order, request.Epayment, validateEpayment: true, order.Id, sendBookingConfirmationAtEpayment);
                    OrderRepository.SaveOrder(DbContext, order);
                    return new AcceptPaymentResponse
                    {
                        Order = order.ToOrder(),
                    };
                }
            }
            catch (Exception e)
            {
                // payment error protocol
                var subject = Booking.EpaymentErrorUnexpectedHeader.Fmt(request.OrderId,
                    request.Epayment?.TransactionId);
                // Every exception, including the duplicate, timeout and not-found errors thrown
                // above, triggers an error notification and is then rethrown unchanged.
                var body = Booking.EpaymentErrorUnexpectedBody.Fmt(request.OrderId, request.Epayment?.TransactionId, e.Message, request.Epayment?.ToJson());
                NotificationManager.Notify("error.booking.epayment", subject, body);
                throw;
            }
            finally
            {
                if (added)
                {
                    // The entry is removed only when this call added it, so the next payment for
                    // the order can proceed.
                    s_pendingPayments.TryRemove2(request.OrderId, out _, 5);
                }
            }
        }

        /// <summary>
        /// Returns true when the order is no longer listed in s_pendingOrders before waitSeconds
        /// checks have run, and false otherwise.
        /// </summary>
        private static bool TryWaitForOrder(AcceptPaymentBase request, int waitSeconds = 30)
        {
            if (waitSeconds < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(waitSeconds));
            }

            int i;
            // The loop checks once per second. With waitSeconds 30, an order that is gone at the
            // third check leaves i at 2 and returns true. An order that is still pending at all 30
            // checks leaves i at 30 and returns false.
            for (i = 0; i < waitSeconds && s_pendingOrders.TryGetValue(request.OrderId, out _); i++)
            {
                log.Warn($"Order {request.OrderId} is still being processed. Wait before payment can be processed...");
                // The calling thread is blocked while it waits.
                System.Threading.Thread.Sleep(1000);
            }
            return i < waitSeconds;
        }

        #region Order history
        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.User, UserAccountRole.System,
            AllowAccessByToken = false)]
        public GetUserAccountBookingHistoryResponse Any(GetUserAccountBookingHistory request)
        {
            // The session's account id is checked against the vendor before the request's own id
            // can take its place.
            request.Session.UserAccountId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId);
            var userAccountId = request.UserAccountId.IsEmpty()
                ? request.Session.UserAccountId
                : request.UserAccountId;
            var userAccount = UserAccountRepository.GetUserAccountById(DbContext, userAccountId);

            // apply default date restrictions
            if (request.From == null && request.To == null)
            {
                // When neither date limit is given, the start date is today minus
                // OrderRetentionYears, or minus 1 year when that setting is unset. For example, a
                // value of 3 starts the history three years back.
                request.From = DateTime.Today.AddYears(-1
                    * (ConfigurationManager.Settings.UserAccountOptions.OrderRetentionYears ?? 1));
            }

            // A SuppressOffline value on the request takes precedence. Without one, offline orders
            // are left out unless ListOfflineOrdersInOrderHistory is set.
            var ignoreOfflineBookings = request.SuppressOffline
                ?? !ConfigurationManager.Settings.UserAccountOptions.ListOfflineOrdersInOrderHistory;

            var internalOrders = OrderRepository.GetOrderHistory(DbContext, userAccountId,
                request.From, request.To, request.Limit, ignoreOfflineBookings, userAccount);

            // Collecting the course ids in a set means each course is fetched only once, even when
            // several orders refer to it.
            var courseIds = new HashSet<string>();
            foreach (var od in internalOrders
                .Where(x => x.OrderDetails.NotNullOrEmpty())
                .SelectMany(x => x.OrderDetails))
            {
                courseIds.Add(od.CourseId.LocalId);
            }

            if (courseIds.Count > 0)
            {
                var courses = CourseRepo.GetCourseDetails(DbContext, courseIds.ToList());
                var courseDic = courses.ToDictionary(x => x.CourseId);
                foreach (var od in internalOrders
                    .Where(x => x.OrderDetails.NotNullOrEmpty())
                    .SelectMany(x => x.OrderDetails))
                {
                    // Details with an empty course id, or with a course that was not returned,
                    // keep their current Course value.
                    if (!od.CourseId.IsEmpty())
                    {
                        if (courseDic.ContainsKey(od.CourseId.LocalId))
                        {
                            od.Course = courseDic[od.CourseId.LocalId];
                        }
                    }
                }
            }

            if (!internalOrders.IsNullOrEmpty())
            {
                OrderRepository.LoadCancellationTerms(DbContext, internalOrders);
            }

            // If there are no orders, Orders is null rather than an empty list.
            var orders = internalOrders.IsNullOrEmpty()
                ? null
                : internalOrders
                    .Select(x =>
                    {
                        // The protocol count is set before ToOrder so that the count is included
                        // in the converted order.
                        x.SetProtocolCount();
                        return x.ToOrder();
                    })
                    .ToList();

            return new GetUserAccountBookingHistoryResponse { Orders = orders };
        }

        [RequireDbFilter]
        public GetOrderResponse Any(GetOrder request)
        {
            if (request == null)
            {
                throw new ArgumentException();
            }

            if (request.OrderId == null)
            {
                throw new ArgumentNullException(nameof(request.OrderId));
            }

            request.OrderId.ParseGlobalId(string.Empty, string.Empty);

            InternalOrder order;
            // Offline cart ids are read as registration ids and loaded as virtual orders. All
            // other ids are looked up among the stored orders.
            if (request.OrderId.TryParseInternalIdFromOfflineCartId(out var internalRegistrationId))
            {
                order = OrderRepository.GetVirtualOrder(DbContext, internalRegistrationId);
            }
            else
            {
                order = OrderRepository.GetOrder(DbContext, x => x.OrderId == request.OrderId);
            }

            if (order == null)
            {
                throw new OrderNotFoundException(Booking.OrderNotFoundBody.Fmt(request.OrderId));
            }

            // Without a token, normal authentication applies. With a token, it must equal the
            // order's token exactly.
            if (request.Token.IsNullOrEmpty())
            {
                this.CheckAuth(request);
            }
            else if (order.Token != request.Token)
            {
                throw new UnauthorizedException(Booking.InvalidToken);
            }

            return ReturnOrder(order);
        }
        
        [RequireDbFilter]
        [AuthenticateUserAccount]
        public GetOrderResponse Any(GetVirtualOrder request)
        {
            if (request == null)
            {
                throw new ArgumentException();
            }

            // A registration id of 0 (the default) is treated as missing.
            if (request.InternalRegistrationId == default)
            {
                throw new ArgumentNullException("request.InternalRegistrationId");
            }

            var order = OrderRepository.GetVirtualOrder(DbContext, request.InternalRegistrationId);
            if (order == null)
            {
                throw new OrderNotFoundException(Booking.OrderNotFoundBody.Fmt(request.InternalRegistrationId));
            }

            return ReturnOrder(order);
        }

        [RequireDbFilter]
        [AuthenticateUserAccount]
        public GetOrdersResponse Any(GetOrders request)
        {
            if (request == null)
            {
                throw new ArgumentException();
            }

            if (request.OrderIds.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(request.OrderIds));
            }

            var orderIds = request.OrderIds;
            // Portal orders are returned as the repository gives them, without loading courses or
            // user accounts.
            if (request.OrderSource == OrderSource.PortalOrders)
            {
                return new GetOrdersResponse { Orders = OrderRepository.GetPortalOrders(DbContext, x => orderIds.Contains(x.OrderId)) };
            }

            // Every save of an order is a row of its own; as in the order history, only the newest (GetOrders lists by Id
            // descending) is kept per OrderId.
            return ReturnOrders(OrderRepository.GetOrders(DbContext, x => orderIds.Contains(x.OrderId))
                .GroupBy(x => x.OrderId).Select(x => x.First()).ToList());
        }
        #endregion Order history

        #region OrderDetails history
        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.User, UserAccountRole.System,
            AllowAccessByToken = false)]
        public GetUserAccountOrderDetailsHistoryResponse Any(GetUserAccountOrderDetailsHistory request)
        {
            request.Session.UserAccountId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId);
            var userAccountId = request.UserAccountId.IsEmpty()
                ? request.Session.UserAccountId
                : request.UserAccountId;
            var userAccount = UserAccountRepository.GetUserAccountById(DbContext, userAccountId);

            var orderDetails = OrderRepository.GetOrderDetailsHistory(DbContext, request, userAccount);
            var persons = new List<Person>();
            // The person list starts with the account's own persons. Then every distinct person
            // referred to by the order details is added, taken from the account's list when it is
            // there and loaded otherwise.
            if (!userAccount.PersonList.IsNullOrEmpty())
            {
                persons.AddRange(userAccount.PersonList);
            }

            foreach (var pid in orderDetails
                .SelectMany(od => od.GetAllPersonIds(true)).Distinct())
            {
                var person = userAccount.PersonList?.FirstOrDefault(p => p.Id == pid)
                    ?? UserAccountRepository.GetPersonById(DbContext, pid);
                persons.Add(person);
            }

            if (orderDetails != null)
            {
                foreach (var orderDetail in orderDetails
                    .Where(od => od.Course != null))
                {
                    // Each course is replaced by a pruned copy that follows request.IncludeFields.
                    orderDetail.Course = orderDetail.Course.GetPrunedCopy(request.IncludeFields);
                }
            }

            return new GetUserAccountOrderDetailsHistoryResponse
            {
                OrderDetails = orderDetails,
                PersonList = persons
            };
        }
        #endregion OrderDetails history

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.User, UserAccountRole.System,
            AllowAccessByToken = false)]
        public GetUserAccountPortalOrderHistoryResponse Any(GetUserAccountPortalOrderHistory request)
        {
            // Only the order ids are returned, without the orders themselves.
            var orderIds = OrderRepository.GetPortalOrderHistory(DbContext, request.UserAccountId);
            return new GetUserAccountPortalOrderHistoryResponse
            {
                OrderIds = orderIds
            };
        }

        /// <summary>
        /// Course details are loaded only when the order has details. A missing user account is
        /// loaded here, and if it cannot be found the call fails.
        /// </summary>
        private GetOrderResponse ReturnOrder(InternalOrder order)
        {
            if (order.OrderDetails.NotNullOrEmpty())
            {
                CourseRepo.LoadCourseDetails(DbContext, order, true);
            }
            if (order.UserAccount == null)
            {
                order.UserAccount = UserAccountRepository.GetUserAccountById(DbContext, order.UserAccountId);
                if (order.UserAccount == null)
                {
                    throw new UserAccountNotFoundException(Booking.UserAccountNotFoundBody.Fmt(order.UserAccountId));
                }
            }

            return new GetOrderResponse
            {
                Order = order.ToOrder(true),
                UserAccount = order.UserAccount
            };
        }

        /// <summary>
        /// Each order gets its course details. The response's UserAccount is taken from the first
        /// order only, so later orders do not have their accounts loaded.
        /// </summary>
        private GetOrdersResponse ReturnOrders(List<InternalOrder> internalOrders)
        {
            var response = new GetOrdersResponse
            {
                Orders = new List<Order>()
            };
            foreach (var internalOrder in internalOrders)
            {
                if (internalOrder.OrderDetails.NotNullOrEmpty())
                {
                    CourseRepo.LoadCourseDetails(DbContext, internalOrder, true);
                }
                // After the first order has set UserAccount, this block is skipped for every later
                // order.
                if (response.UserAccount == null)
                {
                    if (internalOrder.UserAccount != null)
                    {
                        response.UserAccount = internalOrder.UserAccount;
                    }
                    else
                    {
                        internalOrder.UserAccount = UserAccountRepository.GetUserAccountById(DbContext, internalOrder.UserAccountId);
                        if (internalOrder.UserAccount == null)
                        {
                            throw new UserAccountNotFoundException(Booking.UserAccountNotFoundBody.Fmt(internalOrder.UserAccountId));
                        }
                        response.UserAccount = internalOrder.UserAccount;
                    }
                }
                response.Orders.Add(internalOrder.ToOrder(true));
            }

            return response;
        }
    }
}
