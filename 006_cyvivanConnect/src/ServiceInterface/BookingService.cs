/*
 * Exposes booking endpoints that build or check orders before they are processed. CreateOrder
 * starts a new order for the signed-in account, and CreatePreFilledOrder rebuilds an order held by
 * OrderRepository together with an account that holds every person the order mentions.
 * ValidateOrder and ValidateGuestOrder take a client order, guard against reprocessing, wrap it
 * with its account in an InternalOrder and run ValidateOrder on it. All repositories and helpers
 * are public settable properties shared by these handlers, and each handler uses DbContext for its
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using ServiceStack;
using ServiceStack.Data;
using ServiceStack.FluentValidation;
using ServiceStack.FluentValidation.Results;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack.Validation;
using ServiceStack.Web;
using cyvivan.Connect.ServiceInterface.Promotions;
using ICSharpCode.SharpZipLib.Zip;
using cyvivan.Connect.ServiceModel;
using System.Collections.Concurrent;

namespace cyvivan.Connect.ServiceInterface
{
    public partial class BookingService : ServiceBase
    {
        /// <summary>
        /// Dependency on Booking Repo
        /// </summary>
        public IBookingRepository BookingRepository { get; set; }

        /// <summary>
        /// Dependency on UserAccount Repo
        /// </summary>
        public IUserAccountRepository UserAccountRepository { get; set; }

        /// <summary>
        /// Dependency on Course Repo
        /// </summary>
        public ICourseRepository CourseRepo { get; set; }

        /// <summary>
        /// Dependency on Order Repo
        /// </summary>
        public IOrderRepository OrderRepository { get; set; }

        /// <summary>
        /// Dependency on Mandate Repo
        /// </summary>
        public IMandateRepository MandateRepository { get; set; }

        /// <summary>
        /// Dependency on Coupon Repo
        /// </summary>
        public ICouponRepository CouponRepository { get; set; }
        
        /// <summary>
        /// A repo to read from and write to the promotion_xref_usage database. This table keeps track of which promotions &amp;
        /// coupon codes have been used per order &amp; person.
        /// </summary>
        public PromotionUsageRepository PromotionUsageRepository { get; set; }

        /// <summary>
        /// A class  to validate promotions and coupon codes. <see cref="PromotionValidator"/>
        /// </summary>
        public PromotionValidator PromotionValidator { get; set; }

        /// <summary>
        /// Repository interact with DiscountModel <see cref="IDiscountDetailsRepository"/>
        /// </summary>
        public IDiscountDetailsRepository DiscountRepository { get; set; }

        /// <summary>
        /// Search Helper to manage search for this service
        /// </summary>
        public SearchHelper SearchHelper { get; set; }

        /// <summary>
        /// service for sending mails
        /// </summary>
        public IAsyncEmailSender AsyncEmailService { get; set; }

        /// <summary>
        /// Repository for tmp ids
        /// </summary>
        public TmpIdsRepository TmpIdsRepository { get; set; }

        public NewsletterService NewsletterService { get; set; }

        public IConfirmationRepository ConfirmationRepository { get; set; }

        public IAttachmentService AttachmentService { get; set; }

        public ILocalMessageClient LocalMessageClient { get; set; }

        /// <summary>
        /// Used only by the guest handler, which runs it with a named rule set rather than the
        /// default rules.
        /// </summary>
        public IValidator<UserAccount> UserValidator { get; set; }

        public IExportMessageFactory _exportMessageFactory { get; set; }

        /// <summary>
        /// Does nothing, since every dependency is assigned through the public properties after
        /// construction.
        /// </summary>
        public BookingService() { }

        // Create empty order
        [AuthenticateUserAccount]
        public CreateOrderResponse Any(CreateOrder request)
        {
            // Normalises the session id against State.VendorId and writes it back to the session
            // before any lookup, so the account load and the order use the same id.
            request.Session.UserAccountId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId);
            var userAccount = UserAccountRepository.GetUserAccountById(DbContext, request.Session.UserAccountId, null);

            if (userAccount == null)
            {
                throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(request.Session.UserAccountId));
            }

            // The account holder is both owner and bill-to party, and payment defaults to bank
            // transfer from the holder's main bank account.
            Order order = new Order
            {
                OrderId = Guid.NewGuid().ToString(),
                UserAccountId = userAccount.Id,
                BillToAddressId = userAccount.Id,
                Culture = request.Culture,
                PaymentDetails = new PaymentDetails { PaymentMethod = PaymentMethod.banktransfer, BankAccountId = userAccount.GetMainBankAccountId() },
                OrderDetails = new List<OrderDetail>()
            };

            // A null or empty CourseIds list yields an order with no details. Each id, including a
            // repeated one, adds its own detail with the holder as the single normal online
            // attendant.
            if (!request.CourseIds.IsNullOrEmpty())
            {
                foreach (var courseId in request.CourseIds) 
                {
                    order.OrderDetails.Add(new OrderDetail {
                        CourseId = courseId,
                        Attendants = new List<Attendant> {
                            new Attendant {
                                PersonId = userAccount.Id,
                                Quantity = 1,
                                RegistrationLevel = RegistrationLevel.Normal
                            }
                        },
                        RegistrationMode = RegistrationMode.Online
                    });
                }
            }
            InternalOrder internalOrder = InternalOrder.Create(userAccount, order);


            // Problems found here are reported through ToResponseStatus in the response, not by an
            // exception from this method.
            ValidateOrder(internalOrder);

            return new CreateOrderResponse
            {
                UserAccount = userAccount,
                Order = internalOrder.ToOrder(),
                ResponseStatus = internalOrder.ToResponseStatus()
            };

        }

        /// <summary>
        /// Create new order from an order that was already processed before
        /// </summary>
        /// <param name="request">pre filled order that contains the booking data</param>
        /// <returns><see cref="GetOrderResponse"/></returns>
        [AuthenticateUserAccount(isOptional: false, roles: new []{ UserAccountRole.Branch, UserAccountRole.Teamster })]
        public GetOrderResponse Any(CreatePreFilledOrder request)
        {
            if (request.PersonId.IsEmpty())
            {
                throw new cyvivanConnectArgumentMissingException(nameof(request.PersonId));
            }

            var order = OrderRepository.CreatePreFilledOrder(DbContext, request);
            CourseRepo.LoadCourseDetails(DbContext, order, true);

            // A tmp id has no stored account, so an in-memory account with empty lists is built,
            // and the Add calls below can rely on those lists.
            var user = request.PersonId.IsTmpId()
                ? new UserAccount
                {
                    Id = request.PersonId,
                    PersonList = new List<Person>(),
                    BillingRecipients = new List<BillingRecipient>(),
                    BankAccounts = new List<BankAccount>(),
                    LinkedPersons = new List<LinkedPerson>()
                }
                : UserAccountRepository.GetUserAccountById(DbContext, request.PersonId);

            // When the order pays by bank transfer from an account the user does not hold, that
            // account is loaded and attached so the response contains it. If the lookup returns
            // null, nothing is added.
            if (order.PaymentDetails?.PaymentMethod == PaymentMethod.banktransfer &&
                !string.IsNullOrWhiteSpace(order.PaymentDetails?.BankAccountId) &&
                !user.BankAccounts.Any(b => b.Id == order.PaymentDetails?.BankAccountId))
            {
                var bankAccount = UserAccountRepository.GetBankAccountById(DbContext, order.PaymentDetails.BankAccountId);
                if (bankAccount != null)
                {
                    user.BankAccounts.Add(bankAccount);
                }
            }

            // ToHashSet materialises and deduplicates the ids before the loop body adds to
            // PersonList, so the list is not changed while being enumerated. This pass, using the
            // true variant, takes each person from the database.
            foreach (var pid in user.GetAllPersonIds(true).Concat(order.GetAllPersonIds(true)).Except(user.PersonList.Select(x => x.PersonId)).ToHashSet())
            {
                var personInDb = UserAccountRepository.GetPersonById(DbContext, pid);
                addPerson(order, user, pid, personInDb);
            }

            // Runs after the first pass, so Except leaves out persons already added there. Each id
            // still missing gets a placeholder Person that the caller can edit.
            foreach (var pid in user.GetAllPersonIds().Concat(order.GetAllPersonIds()).Except(user.PersonList.Select(x => x.PersonId)).ToHashSet())
            {
                var person = new Person
                {
                    Id = pid,
                    CareOf = "Record should be replaced with actual user data.",
                    Readonly = false
                };
                addPerson(order, user, pid, person);
            }

            order.UserAccountId = user.Id;

            // Safe() turns a missing session or role list into no roles, so callers without the
            // Admin flag see every stored person as read-only. Persons with tmp ids stay editable.
            if (!(request?.Session?.Roles).Safe().Any(role => role.HasFlag(UserAccountRole.Admin)))
            {
                foreach (var person in user.PersonList.Where(p => !p.PersonId.IsTmpId()))
                {
                    person.Readonly = true;
                }
            }

            return new GetOrderResponse
            {
                UserAccount = user,
                Order = order.ToOrder()
            };
        }

        /// <summary>
        /// Adds a person to a user account
        /// </summary>
        /// <param name="internalOrder">contains the order data</param>
        /// <param name="user">user account of the order, mutated</param>
        /// <param name="pid">person to be added</param>
        /// <param name="person">the person (either actual or dummy)</param>
        private static void addPerson(InternalOrder internalOrder, UserAccount user, GlobalId pid, Person person)
        {
            // Duplicates are not checked here, because both callers pass only ids not yet in
            // PersonList.
            user.PersonList.Add(person);

            if (pid == internalOrder.BillToAddressId)
            {
                internalOrder.BillToAddressId = pid;
                // The bill-to person, unless it is the holder, is added as a billing recipient
                // marked for insert.
                if (pid != user.Id)
                {
                    user.BillingRecipients.Add(new BillingRecipient(pid, "", DbChangeAction.insert));
                }
            }

            // Any non-holder id with the person type code also becomes a linked person, so one id
            // can be both a billing recipient and a linked person.
            if (pid != user.Id && pid.TypeCode == GlobalId.PersonType)
            {
                user.LinkedPersons.Add(new LinkedPerson(pid, "", DbChangeAction.insert));
            }
        }

        /// <summary>
        /// Validate order
        /// </summary>
        /// <param name="request">Order request</param>
        /// <returns><see cref="ValidateOrderResponse"/></returns>
        [RequireDbFilter]
        [AuthenticateUserAccount]
        public ValidateOrderResponse Any(ValidateOrder request)
        {
            if (request is null)
            {
                throw new ArgumentException();
            }
            if (request.Order == null) {
                throw new ArgumentException(Localization.Booking.OrderMissingBody);
            }
            // The request culture overrides any culture sent inside the order.
            request.Order.Culture = request.Culture;

            // Runs before any account lookup, so an order already processed is rejected first.
            CheckIfAlreadyProcessed(request.Order);

            UserAccount dependent;

            // check that user belongs to order. if NOT a staff and a dependent.
            try
            {
                // A null result and UserAccountNotFoundException both become UnauthorizedException
                // with the same message, so callers cannot tell the two cases apart.
                dependent = UserAccountRepository.GetUserAccountById(DbContext, request.Order.UserAccountId, null);

                if (dependent == null)
                {
                    throw new UnauthorizedException(Localization.Booking.UserAccountNotFoundBody.Fmt(request.Order.UserAccountId));
                }
            }
            catch (UserAccountNotFoundException)
            {
                throw new UnauthorizedException(Localization.Booking.UserAccountNotFoundBody.Fmt(request.Order.UserAccountId));
            }
            var internalOrder = InternalOrder.Create(dependent, request.Order);

            // Tmp ids are replaced before ValidateOrder, so validation and the returned order use
            // the final ids.
            this.TmpIdsRepository.ReplaceTmpIds(internalOrder, internalOrder.UserAccount);
            ValidateOrder(internalOrder);

            return new ValidateOrderResponse
            {
                Order = internalOrder.ToOrder(),
                ResponseStatus = internalOrder.ToResponseStatus(),
                StatusUpdates = GetCourseStatusList(internalOrder)
            };
        }

        /// <summary>
        /// Returns null, not an empty list, when the order or its details are null. Details without
        /// a loaded Course are skipped.
        /// </summary>
        private List<CourseStatus> GetCourseStatusList(InternalOrder order)
        {
            if (order?.OrderDetails is object)
            {
                // Both scripts are fetched once per call and shared by every course in the loop.
                var customPreProcessor = this.ConfigurationManager.GetCompiledScript<ScriptHelper.ICustomCourseProcessor>("01-CoursePre");
                var customPostProcessor = this.ConfigurationManager.GetCompiledScript<ScriptHelper.ICustomCourseProcessor>("02-CoursePost");

                return order.OrderDetails.Where(od => od.Course is object)
                    .Select(od =>
                    {
                        // Post-processing changes the course object in place, and PopulateWith
                        // then copies its same-named properties into the status entry.
                        this.CourseRepo.PostProcessCourseDetails(od.Course, false, customPreProcessor, customPostProcessor);
                        var res = new CourseStatus();
                        res.PopulateWith(od.Course);
                        return res;
                    }).ToList();
            }

            return null;
        }

        /// <summary>
        /// Validate order (if not logged in)
        /// </summary>
        /// <param name="request">guest order request</param>
        /// <returns><see cref="ValidateGuestOrderResponse"/></returns>
        [RequireDbFilter]
        public ValidateGuestOrderResponse Any(ValidateGuestOrder request)
        {
            if (request is null)
            {
                throw new ArgumentException();
            }
            if (request.Order == null) {
                throw new ArgumentException(Localization.Booking.OrderMissingBody);
            }
            request.Order.Culture = request.Culture;

            // As in the logged-in path, the reprocessing check runs before the account is
            // examined.
            CheckIfAlreadyProcessed(request.Order);

            if (request.UserAccount == null)
            {
                throw new ArgumentException(Localization.Booking.UserAccountMissingBody);
            }

            // The guest account is checked only with the named address rule set, and a failure
            // throws the collected validation errors.
            var validationResult = UserValidator.Validate(new ValidationContext<UserAccount>(request.UserAccount, null, new MultiRuleSetValidatorSelector("__USER_ACCOUNT_WITH_ADRESS__")));

            if (!validationResult.IsValid)
            {
                throw validationResult.ToException();
            }

            // Unlike the logged-in path, tmp ids are not replaced here, and the account is flagged
            // as a guest. The response returns the account held by the internal order.
            var goInternalOrder = InternalOrder.Create(request.UserAccount, request.Order, guest: true);
            ValidateOrder(goInternalOrder);

            return new ValidateGuestOrderResponse
            {
                Order = goInternalOrder.ToOrder(),
                UserAccount = goInternalOrder.UserAccount,
                ResponseStatus = goInternalOrder.ToResponseStatus(),
                StatusUpdates = GetCourseStatusList(goInternalOrder)
            };
        }
    }
}
