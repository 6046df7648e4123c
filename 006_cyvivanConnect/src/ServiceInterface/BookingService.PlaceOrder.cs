/*
 * Places course bookings: it checks the request, resolves the booking account, turns the request
 * into an InternalOrder and processes it in a transaction held under the static s_orderSyncLock,
 * so only one order is processed at a time. CheckIfAlreadyProcessed runs before processing, and
 * the try blocks release the order id from s_pendingOrders in their finally clause. One-way
 * variants set OneWay and either forward to the basic handlers or run supervised processing
 * themselves; guest variants take the account from the request. Portal orders are saved in bulk
 * with fees and an overview mail, and balance conversion turns an account's credit into a coupon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Dapper;
using ServiceStack.Web;
using cyvivan.Connect.ServiceInterface.Localization;
using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;

namespace cyvivan.Connect.ServiceInterface
{
  public partial class BookingService : ServiceBase
  {
    /// <summary>
    /// Validates the age signalized by the attendant against the courses mininum or maximum age with respect to <paramref name="internalOrderDetail"/>.UnitOfAge
    /// </summary>
    /// <param name="internalOrderDetail">The internal order detail containing the course which holds the validation rules.</param>
    /// <param name="atts">The attendants specified in the order with corresponding persons containing their date of births.</param>
    private static void ValidateAge(InternalOrderDetail internalOrderDetail,
      IEnumerable<InternalAttendant> atts)
    {
      // Wishing and waiting registrations skip the age check entirely.
      if (RegistrationMode.Wishing == internalOrderDetail.RegistrationMode
        || RegistrationMode.Waiting == internalOrderDetail.RegistrationMode)
      {
        return;
      }
      foreach (var att in atts)
      {
        // A missing birth date records AgeRequired and skips the range checks for this attendant
        // only.
        if (!att.Person.DateOfBirth.HasRealValue())
        {
          internalOrderDetail.AddValidationError(ValidationErrorCode.AgeRequired,
            internalOrderDetail.CourseId, att.PersonId, "dateOfBirth",
            Booking.AgeRequired.Fmt(att.PersonId));
          continue;
        }
        // Age is measured at the course start date in the course's unit, and falls back to years
        // when the course or unit is missing.
        var age = att.Person.DateOfBirth.Value.GetAge(internalOrderDetail.Course?.StartDate,
          internalOrderDetail.Course?.UnitOfAge ?? UnitOfAge.Years);

        // A null or zero MaxAge means no upper limit; the comparison is strict, so with MaxAge 12
        // an attendant aged 12 passes and one aged 13 fails.
        if (internalOrderDetail.Course.MaxAge != null
          && internalOrderDetail.Course.MaxAge > 0
          && age > internalOrderDetail.Course.MaxAge)
        {
          internalOrderDetail.AddValidationError(ValidationErrorCode.MaxAgeExceeded, internalOrderDetail.CourseId,
            att.PersonId, "dateOfBirth", Booking.MaxAgeExceeded.Fmt(att.PersonId));
        }

        // A null or zero MinAge likewise means no lower limit; with MinAge 6, age 5 fails and age
        // 6 passes.
        if (internalOrderDetail.Course.MinAge != null
          && internalOrderDetail.Course.MinAge > 0
          && age < internalOrderDetail.Course.MinAge)
        {
          internalOrderDetail.AddValidationError(ValidationErrorCode.MinAgeRequired, internalOrderDetail.CourseId,
            att.PersonId, "dateOfBirth", Booking.MinAgeRequired.Fmt(att.PersonId));
        }
      }
    }

    /// <summary>
    /// Validates that the given order contains at least one order detail.
    /// </summary>
    /// <param name="incomingOrder">The incoming order to validate.</param>
    /// <returns>The given order if valid.</returns>
    private InternalOrder ValidateSupervisedOrder(InternalOrder incomingOrder)
    {
      // Missing details only add an error; the order is still returned so the caller can act on
      // its validation status.
      if (incomingOrder.OrderDetails.IsNullOrEmpty())
      {
        incomingOrder.AddValidationError(ValidationErrorCode.OrderDetailsMissing, "InternalOrderDetails",
          Booking.OrderDetailsMissing);
      }

      return incomingOrder;
    }

    #region Public Methods

    /// <summary>
    /// Books an order for an existing account identified by the order's UserAccountId.
    /// </summary>
    [RequireDbFilter]
    [LogRequest]
    [AuthenticateUserAccount]
    public PlaceOrderResponse Any(PlaceOrder request)
    {
      if (request.Order == null)
      {
        throw new ArgumentException(Booking.OrderMissingBody);
      }
      // The request culture is copied onto the order, where mail sending reads it.
      request.Order.Culture = request.Culture;

      // The duplicate check runs before the try; once inside it, the finally clause releases the
      // order id whatever happens.
      CheckIfAlreadyProcessed(request.Order);

      try
      {
        var userAccount = UserAccountRepository.GetUserAccountById(DbContext, request.Order.UserAccountId);
        log.DebugFormat("User account retrieved from database");
        // The account must exist in the database, since the order is built from the stored account
        // rather than from request data.
        if (userAccount == null)
        {
          throw new UserAccountNotFoundException(
            Booking.UserAccountNotFoundBody.Fmt(request.Order.UserAccountId));
        }
        var incomingOrder = InternalOrder.Create(userAccount, request.Order, false, request.OneWay);

        var rollback = request.Order.Rollback == true || ConfigurationManager.Settings.TestOptions?.RollbackRegistrations == true;

        // we can't rely upon course capacity, that's why we must enforce single order processing
        lock (s_orderSyncLock)
        {
          // The transaction is scoped to the block inside the lock and ends when the response is
          // returned.
          using var dbTransaction =
            DbContext.BeginTransaction(rollback
              ? DbTransactionScope.RollbackInnerScope
              : DbTransactionScope.CommitInnerScope);
          var response = ProcessOrder(incomingOrder, request.Session);

          // In rollback mode the response from ProcessOrder is still returned, but all its writes
          // are discarded.
          if (rollback)
          {
            dbTransaction.Rollback();
            log.Warn("TESTMODE-Order has been rolled back.");
          }
          else
          {
            dbTransaction.Commit();
          }

          return response;
        }
      }
      finally
      {
        // Runs on success and on exceptions, releasing this order id from s_pendingOrders.
        s_pendingOrders.TryRemove2(request.Order.OrderId, out _, 5);
      }
    }

    /// <summary>
    /// Portal can book someone else (including completely new accounts)
    /// UC-O: 3 Buchung eines Kurses durch Portal
    /// </summary>
    [RequireDbFilter]
    [LogRequest]
    [AuthenticateUserAccount(false, UserAccountRole.Backoffice, UserAccountRole.PortalUser)]
    public PlaceOrderResponse Any(PlaceGuestOrder request)
    {
      // Guest orders carry the full account in the request, and it must contain at least one
      // person.
      if (request.UserAccount == null)
      {
        throw new ArgumentException("User account object is null.", nameof(request.UserAccount));
      }

      if (request.UserAccount.PersonList.IsNullOrEmpty())
      {
        throw new ArgumentException("Person list of user account object is null or empty.",
          nameof(request.UserAccount.PersonList));
      }

      if (request.Order == null)
      {
        throw new ArgumentException(Booking.OrderMissingBody);
      }
      request.Order.Culture = request.Culture;

      CheckIfAlreadyProcessed(request.Order);

      try
      {
        // The order is created with the guest flag set, from the request account rather than a
        // stored one.
        var incomingOrder = InternalOrder.Create(request.UserAccount, request.Order, true, request.OneWay);

        var rollback = request.Order.Rollback == true || ConfigurationManager.Settings.TestOptions?.RollbackRegistrations == true;

        // we can't rely upon course capacity, that's why we must enforce single order processing
        lock (s_orderSyncLock)
        {
          using var dbTransaction =
            DbContext.BeginTransaction(rollback
              ? DbTransactionScope.RollbackInnerScope
              : DbTransactionScope.CommitInnerScope);

          // Runs inside the transaction and before SearchOrCreateUser, so the pruning and the user
          // creation both take part in a rollback.
          incomingOrder.RemoveUnusedPersons(incomingOrder.UserAccount);

          // Search or create for guest user
          SearchOrCreateUser(incomingOrder);

          var response = ProcessOrder(incomingOrder, request.Session);

          if (rollback)
          {
            dbTransaction.Rollback();
            log.Warn("TESTMODE-Order has been rolled back.");
          }
          else
          {
            dbTransaction.Commit();
          }

          return response;
        }
      }
      finally
      {
        s_pendingOrders.TryRemove2(request.Order.OrderId, out _, 5);
      }
    }

    [WaitForDbRequestFilter]
    [LogRequest(Force = true)]
    [AuthenticateUserAccount(true)]
    public PlaceOrderResponse Any(PlaceOneWayUserOrder request)
    {
      if (request.Order == null)
      {
        throw new ArgumentException(Booking.OrderMissingBody);
      }

      // Marks the request as one-way and reuses the PlaceOrder handler; the cast works because the
      // one-way request type derives from PlaceOrder.
      request.OneWay = true;
      return Any((PlaceOrder)request);
    }

    [WaitForDbRequestFilter]
    [LogRequest(Force = true)]
    [AuthenticateUserAccount(true, UserAccountRole.Backoffice, UserAccountRole.PortalUser)]
    public PlaceOrderResponse Any(PlaceOneWayOrder request)
    {
      if (request.Order == null)
      {
        throw new ArgumentException(Booking.OrderMissingBody);
      }

      // Same approach for guests: flag as one-way and forward to the PlaceGuestOrder handler.
      request.OneWay = true;
      return Any((PlaceGuestOrder)request);
    }

    [WaitForDbRequestFilter]
    [LogRequest(Force = true)]
    [AuthenticateUserAccount(true)]
    public PlaceOrderResponse Any(PlaceOneWayUserSupervisedOrder request)
    {
      if (request.Order == null)
      {
        throw new ArgumentException(Booking.OrderMissingBody);
      }

      // Unlike the other one-way user handler, this one does not forward; it runs
      // ProcessSupervisedOrder itself.
      request.OneWay = true;
      request.Order.Culture = request.Culture;
      CheckIfAlreadyProcessed(request.Order);

      // The account lookup sits outside the try, so a missing account throws before the finally
      // clause that releases the order id.
      var userAccount = UserAccountRepository.GetUserAccountById(DbContext, request.Order.UserAccountId);
      log.DebugFormat("User account retrieved from database");
      if (userAccount == null)
      {
        throw new UserAccountNotFoundException(
          Booking.UserAccountNotFoundBody.Fmt(request.Order.UserAccountId));
      }

      try
      {
        var incomingOrder = InternalOrder.Create(userAccount, request.Order, false, request.OneWay);

        var rollback = request.Order.Rollback == true || ConfigurationManager.Settings.TestOptions?.RollbackRegistrations == true;

        // we can't rely upon course capacity, that's why we must enforce single order processing
        lock (s_orderSyncLock)
        {
          using var dbTransaction =
            DbContext.BeginTransaction(rollback
              ? DbTransactionScope.RollbackInnerScope
              : DbTransactionScope.CommitInnerScope);
          var response = ProcessSupervisedOrder(incomingOrder, request.Session);

          if (rollback)
          {
            dbTransaction.Rollback();
            log.Warn("TESTMODE-Order has been rolled back.");
          }
          else
          {
            dbTransaction.Commit();
          }

          return response;
        }
      }
      finally
      {
        s_pendingOrders.TryRemove2(request.Order.OrderId, out _, 5);
      }
    }

    [WaitForDbRequestFilter]
    [LogRequest(Force = true)]
    [AuthenticateUserAccount(true, UserAccountRole.Backoffice, UserAccountRole.PortalUser)]
    public PlaceOrderResponse Any(PlaceOneWaySupervisedOrder request)
    {
      if (request.UserAccount == null)
      {
        throw new ArgumentException("User account object is null.");
      }

      if (request.UserAccount.PersonList.IsNullOrEmpty())
      {
        throw new ArgumentException("Person list of user account object is null or empty.");
      }

      if (request.Order == null)
      {
        throw new ArgumentException(Booking.OrderMissingBody);
      }

      request.OneWay = true;
      request.Order.Culture = request.Culture;

      CheckIfAlreadyProcessed(request.Order);

      try
      {
        // Builds the order from the request account as PlaceGuestOrder does, but skips the person
        // pruning and SearchOrCreateUser.
        var incomingOrder = InternalOrder.Create(request.UserAccount, request.Order, true, request.OneWay);

        var rollback = request.Order.Rollback == true || ConfigurationManager.Settings.TestOptions?.RollbackRegistrations == true;
        // we can't rely upon course capacity, that's why we must enforce single order processing
        lock (s_orderSyncLock)
        {
          using var dbTransaction =
            DbContext.BeginTransaction(rollback
              ? DbTransactionScope.RollbackInnerScope
              : DbTransactionScope.CommitInnerScope);
          var response = ProcessSupervisedOrder(incomingOrder, request.Session);

          if (rollback)
          {
            dbTransaction.Rollback();
            log.Warn("TESTMODE-Order has been rolled back.");
          }
          else
          {
            dbTransaction.Commit();
          }

          return response;
        }
      }
      finally
      {
        s_pendingOrders.TryRemove2(request.Order.OrderId, out _, 5);
      }
    }

    [RequireDbFilter]
    [LogRequest]
    public List<PlaceOrderResponse> Any(PlaceLegacyOrder request)
    {
      // Each guest order runs through the full PlaceGuestOrder handler in turn, with its own
      // duplicate check, lock and transaction; an exception stops the loop while earlier orders
      // stay committed.
      request.ThrowIfNull(nameof(request));

      var result = new List<PlaceOrderResponse>();
      foreach (var guestOrder in request.GuestOrders)
      {
        var response = Any(guestOrder);
        result.Add(response);
      }
      return result;
    }

    [WaitForDbRequestFilter]
    [LogRequest(Force = true)]
    [AuthenticateUserAccount(true, UserAccountRole.Backoffice, UserAccountRole.PortalUser)]
    public SavePortalOrderResponse Any(SavePortalOneWayOrder request)
    {
      // Marks the request as one-way and forwards it to the SavePortalOrder handler.
      request.OneWay = true;
      return Any((SavePortalOrder)request);
    }

    [WaitForDbRequestFilter]
    [LogRequest(Force = true)]
    [AuthenticateUserAccount(true, UserAccountRole.Backoffice, UserAccountRole.PortalUser)]
    public SavePortalOrderResponse Any(SavePortalOrder request)
    {
      // Saves several portal orders for one account together.
      if (request.Orders.IsNullOrEmpty())
      {
        throw new ArgumentException(Booking.OrderMissingBody);
      }

      // Guest requests must supply the account, while other requests may rely on a stored account
      // id.
      if (request.Guest && request.UserAccount == null)
      {
        throw new ArgumentException(Booking.UserAccountMissingBody);
      }

      var incomingOrders = new List<InternalOrder>();
      UserAccount user;
      // Guest orders use the request account as is; otherwise a supplied account is stored via
      // SetUserAccount, or the account is loaded by UserAccountId.
      if (request.Guest)
      {
        user = request.UserAccount;
      }
      else
      {
        // user account from db needed for fees and reductions
        user = request.UserAccount == null
          ? UserAccountRepository.GetUserAccountById(DbContext, request.UserAccountId)
          : UserAccountRepository.SetUserAccount(DbContext, request.UserAccount);
      }

      try
      {
        foreach (var order in request.Orders)
        {
          // Fees are computed for each detail from the chosen account and that order's payment
          // details; null details are skipped.
          var incomingOrder = InternalOrder.Create(user, order, false, request.OneWay);

          incomingOrder.OrderDetails?.ForEach(od =>
          {
            if (od != null)
            {
              od.ComputeFees(user, order.PaymentDetails, ConfigurationManager.Settings.BookingOptions);
            }
          });

          incomingOrders.Add(incomingOrder);
        }

        if (request.Guest)
        {
          // For guests, the portal user is created once from all collected orders.
          UserAccountRepository.CreatePortalUser(DbContext, incomingOrders);
        }

        // total order fee must be computed after guest account handling, since promotion code may not be valid for guests
        incomingOrders.ComputeTotalFees();

        // All orders are saved together under ParentOrderId before their registrations are
        // written.
        OrderRepository.SavePortalOrders(DbContext, incomingOrders, request.ParentOrderId, request.Guest);

        OrderRepository.SaveCmxPortalRegistrations(DbContext, incomingOrders);

        var mailContexts = incomingOrders.CreateBookingConfirmationOverviewMailContext(request.Tan, ConfigurationManager.Settings.NotificationOptions);
        // One overview mail covers all orders; it uses the culture and id of the first order and
        // is skipped when the context has no recipient.
        if (!string.IsNullOrWhiteSpace(mailContexts.MailTo))
        {
          var sendMailRequest = new SendEmail
          {
            Culture = incomingOrders.First().Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
            TemplateName = "booking_confirmation_portal_overview.tmpl",
            DataContext = mailContexts,
            DataContextType = typeof(BookingConfirmationPortalOverviewMailContext),
            DataContextId = incomingOrders.First().Id,
            DueDate = DateTime.Now,
          };

          AsyncEmailService.SendAsync(sendMailRequest);
        }

        return new SavePortalOrderResponse
        {
          UserAccountId = user.Id
        };
      }
      catch (Exception ex)
      {
        // On any failure, an internal mail containing the exception and the serialized request is
        // sent through the error.portal.save.order notification.
        log.Error($"An error accured while processing {nameof(SavePortalOrder)}\n{ex}");
        var mailContext = new GeneralMailContext
        {
          Subject = $"Fehler beim Verarbeiten von {nameof(SavePortalOrder)}",
          Body = $"Beim Verabrbeiten von {nameof(SavePortalOrder)} ist folgender Fehler aufgetreten:\n" +
            $"{ex}\n\n" +
            $"Request:\n" +
            $"{request.ToJson()}"
        };
        var sendMailRequest = new SendEmail
        {
          Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
          TemplateName = "general.tmpl",
          DataContext = mailContext,
          DataContextType = typeof(RegistrationCancellationMailContext),
          DataContextId = 0,
          Internal = true,
        };
        NotificationManager.Notify("error.portal.save.order", sendMailRequest);

        //return created user account id
        if (user != null && !user.Id.IsEmpty())
        {
          return new SavePortalOrderResponse
          {
            UserAccountId = user.Id
          };
        }

        throw ex;
      }
    }

    /// <summary>
    /// Converts an account's available balance into a coupon of the same value.
    /// </summary>
    [AuthenticateUserAccount(true, UserAccountRole.Backoffice, UserAccountRole.PortalUser)]
    public ConvertBalanceToCouponResponse Any(ConvertBalanceToCoupon request)
    {
      request.ThrowIfNull();
      request.UserAccountId.LocalId.ThrowIfNull();

      var userAccount = UserAccountRepository.GetUserAccountById(DbContext, request.UserAccountId);
      // The email falls back to the account's own mail when none is given or when the given one
      // matches one of the person's email contacts, ignoring case; any other address is kept if it
      // is valid.
      if (string.IsNullOrEmpty(request.Email) || userAccount.GetUserAccountPerson().ContactInformation.Any(c => (c.Type == ContactEntryType.email || c.Type == ContactEntryType.email) && c.Value?.ToLower() == request.Email.ToLower()))
      {
        request.Email = userAccount.GetUserMail(false);
      }
      if (!request.Email.IsValidEmail())
      {
        throw new Exception("Es wurde keine gültige Email gefunden.");
      }

      // A null or zero balance is rejected; a non-zero balance such as 25.50 becomes the coupon
      // value.
      if (userAccount.AvailableBalance.GetValueOrDefault() == 0)
      {
        throw new Exception("Es gibt kein Guthaben zur Umwandlung.");
      }
      decimal couponValue = userAccount.AvailableBalance.Value.ToDecimal();

      // The steps run in order: validate the conversion course and the balance, sign up for the
      // coupon course at the coupon value, pay that registration from the balance, create the
      // coupon tied to the registration, then send the mails.
      CourseRepo.ValidateConversionCouponCourse(DbContext);

      BookingRepository.ValidateUserBalance(DbContext, request.UserAccountId);
      var registrationId = BookingRepository.SignupVariableCouponCourse(DbContext, ConfigurationManager.Settings.UserAccountOptions.BalanceConversionCouponCourseId, couponValue, request.UserAccountId);

      BookingRepository.PayRegistrationWithUserBalance(DbContext, request.UserAccountId, registrationId, false);

      var coupon = CouponRepository.CreateCoupon(DbContext, couponValue, "Guthaben", "Guthabenumwandlung", registrationId, request.UserAccountId);

      SendBalanceToCouponConversionMails(DbContext, userAccount, request.Email, couponValue, coupon, registrationId);

      return new ConvertBalanceToCouponResponse
      {
        Coupon = coupon,
      };
    }

    #endregion Public Methods
  }
}
