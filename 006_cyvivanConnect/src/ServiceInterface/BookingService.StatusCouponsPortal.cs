/*
 * Serves order and registration status lookups, lists incomplete orders, validates coupons,
 * exchanges portal registrations over a message queue, repairs orders that lack a bank account
 * link, and manages temporary attachments. Every lookup reads through BookingService's shared
 * DbContext and repositories, and order lookups are limited to the configured export target
 * instance. The portal export builds globalized registration records, sends them grouped by portal
 * vendor in one RPC, and then marks only the registrations of vendors that reported success. The
 * static dictionaries and the lock at the end are shared by all BookingService instances and
 * threads.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel;

#endregion

using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using ServiceStack.Logging;
using System.ServiceModel;
using System.Threading;
using AssertExtensions = ServiceStack.AssertExtensions;
using System.Collections.Concurrent;
using TimeoutException = System.TimeoutException;

namespace cyvivan.Connect.ServiceInterface
{
	public partial class BookingService : ServiceBase
	{
		[RequireDbFilter]
		public GetOrderStatusResponse Any(GetOrderStatus request)
		{
			if(request == null)
			{
				throw new ArgumentException();
			}

			if(request.Tan.IsNullOrEmpty())
			{
				throw new cyvivanConnectArgumentException(nameof(request.Tan));
			}

			// An order matches only by TAN together with the configured export target, so a TAN
			// from another instance is reported as not found.
			var order = OrderRepository.GetOrder(DbContext, x =>
				x.Tan == request.Tan && x.WS_InstanceId == ConfigurationManager.Settings.ExportOptions.ExportTarget);

			if(order == null)
			{
				throw new OrderNotFoundException(Localization.Booking.OrderNotFoundBody.Fmt(request.Tan));
			}

			// Course details are loaded only when the order has details to fill.
			if(order.OrderDetails.NotNullOrEmpty())
			{
				CourseRepo.LoadCourseDetails(DbContext, order, false);
			}

			order.UserAccount = UserAccountRepository.GetUserAccountById(DbContext, order.UserAccountId);
			if(order.UserAccount == null)
			{
				throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(order.UserAccountId));
			}

			order.SetUserAccount();

			var orderStatusResponse = new GetOrderStatusResponse
			{
				Order = order.ToExtendedOrder(),
				UserAccount = order.UserAccount
			};
			// The order's mails are returned with their DataContext cleared, so the caller
			// receives only their metadata.
			orderStatusResponse.Mails = LocalMessageClient.GetMails(order.Id);
			if(!orderStatusResponse.Mails.IsNullOrEmpty())
			{
#pragma warning disable CS0618 // Type or member is obsolete
				orderStatusResponse.Mails.ForEach(x => x.DataContext = null);
#pragma warning restore CS0618 // Type or member is obsolete
			}

			return orderStatusResponse;
		}

		[RequireDbFilter]
		[AuthenticateUserAccount(true, UserAccountRole.CourseValidator, UserAccountRole.Lecturer, UserAccountRole.IntegrationService)]
		public GetRegistrationStatusResponse Any(GetRegistrationStatus request)
		{
			if(request == null)
			{
				throw new ArgumentException();
			}

			if(request.PersonId.IsEmpty())
			{
				throw new cyvivanConnectArgumentException($"{nameof(request.PersonId)} must not be empty.");
			}

			if(request.CourseId.IsEmpty() && request.CourseIds.IsEmpty())
			{
				throw new cyvivanConnectArgumentException($"Either {nameof(request.CourseId)} or {nameof(request.CourseIds)} must not be empty.");
			}

			// A non-empty CourseIds list takes precedence; otherwise the single CourseId is
			// wrapped in a one-item list.
			var courseIds = !request.CourseIds.IsEmpty() ? request.CourseIds : new List<GlobalId>()
			{
				request.CourseId
			};

			// The single person is passed as a one-item array, so this endpoint and the bulk
			// endpoint use the same repository query.
			var status = OrderRepository.GetRegistrationStatus(DbContext, courseIds, new[] { request.PersonId });

			// A null result, or one with an empty Status list, becomes a NotFoundException instead
			// of being returned.
			if(status == null || status.Status.IsNullOrEmpty())
			{
				throw new NotFoundException($"No registration for course {request.CourseId} and person {request.PersonId} found.");
			}

			return status;
		}

		/// <summary>
		/// Only the IntegrationService role may call this. Both id lists are required and are
		/// passed unchanged to the same repository query as the single lookup.
		/// </summary>
		[RequireDbFilter]
		[AuthenticateUserAccount(true, UserAccountRole.IntegrationService)]
		public GetRegistrationStatusResponse Any(GetRegistrationStatusBulk request)
		{
			if(request == null)
			{
				throw new ArgumentException();
			}

			if(request.PersonIds.IsEmpty())
			{
				throw new cyvivanConnectArgumentException($"{nameof(request.PersonIds)} must not be empty.");
			}
			if(request.CourseIds.IsEmpty())
			{
				throw new cyvivanConnectArgumentException($"{nameof(request.CourseIds)} must not be empty.");
			}

			var status = OrderRepository.GetRegistrationStatus(DbContext, request.CourseIds, request.PersonIds);

			if(status == null || status.Status.IsNullOrEmpty())
			{
				throw new NotFoundException($"No registration for course {request.CourseIds} and person {request.PersonIds} found.");
			}

			return status;
		}

		[RequireDbFilter]
		public GetErroneousOrdersResponse Any(GetErroneousOrders request)
		{
			// Without From, the window starts one month before today at midnight, and the request
			// object keeps that value.
			if(!request.From.HasValue)
			{
				request.From = DateTime.Today.AddMonths(-1);
			}

			// Any order of this instance that is not in Completed status and is dated on or after
			// From counts as erroneous.
			var resultList = OrderRepository.GetOrders(DbContext, x =>
				x.WS_InstanceId == ConfigurationManager.Settings.ExportOptions.ExportTarget &&
				x.BookingStatus != BookingStatus.Completed && x.OrderDate >= request.From.Value);

			return new GetErroneousOrdersResponse
			{
				Orders = resultList.Select(x => x.ToExtendedOrder()).ToList()
			};
		}
		/// <summary>
		/// A missing number or code throws. An unknown number adds CouponNotFound and returns false
		/// with coupon null. Otherwise the first failing check, in the order code, credit, expiry,
		/// adds one error and sets IsValid to false; only a coupon that passes all three is valid.
		/// </summary>
		private bool TryValidateCoupon(IHasStatus orderContext, string couponNumber, string couponCode, out Coupon coupon)
		{
			if(string.IsNullOrWhiteSpace(couponNumber))
			{
				throw new ArgumentException(Localization.Coupon.CouponNumberMissing);
			}

			if(string.IsNullOrEmpty(couponCode))
			{
				throw new ArgumentException(Localization.Coupon.CouponCodeMissing);
			}			

			coupon = CouponRepository.GetCoupon(DbContext, couponNumber);

			if(coupon == null)
			{
				orderContext.AddValidationError(ValidationErrorCode.CouponNotFound, "CouponNumber", Localization.Coupon.CouponNotFound.Fmt(couponNumber));
				return false;
			}

			// The stored code is compared with the trimmed input, so spaces around the code in the
			// request do not fail verification.
			if(coupon.VerificationCode != couponCode.Trim())
			{
				coupon.IsValid = false;
				orderContext.AddValidationError(ValidationErrorCode.CouponVerificationFailed, "CouponCode", Localization.Coupon.CouponVerificationFailed.Fmt(couponNumber));
			}
			else if(coupon.RemainingCredit <= decimal.Zero)
			{
				coupon.IsValid = false;
				orderContext.AddValidationError(ValidationErrorCode.CouponNoFundsLeft, "RemainingValue", Localization.Coupon.NoFundsLeft.Fmt(couponNumber));
			}
			else if(coupon.ExpirationDate != null && coupon.ExpirationDate <= DateTime.Today)
			{
				coupon.IsValid = false;
				orderContext.AddValidationError(ValidationErrorCode.CouponExpired, "CouponNumber", Localization.Coupon.CouponExpired.Fmt(couponNumber, coupon.ExpirationDate));
			}
			else
			{
				coupon.IsValid = true;
			}

			return coupon.IsValid;
		}

		[RequireDbFilter]
		public ValidateCouponResponse Any(ValidateCoupon request)
		{
			var orderContext = new StatusContainer();

			// The coupon is returned when it is valid or when no error was recorded; otherwise the
			// collected validation errors become the response status.
			if(TryValidateCoupon(orderContext, request.CouponNumber, request.CouponCode, out var coupon) || orderContext.ValidationErrors.IsNullOrEmpty())
			{
				return new ValidateCouponResponse
				{
					Coupon = coupon
				};
			}
			else
			{
				return new ValidateCouponResponse
				{
					ResponseStatus = orderContext.ToResponseStatus()
				};
			}		
		}

		/// <summary>
		/// Exports all stored portal registrations. Their ids are globalized for this vendor, the
		/// list is grouped by portal vendor and sent as one RPC, and when that succeeds the
		/// exported registrations are marked in the database.
		/// </summary>
		public ExportPortalRegistrationsResponse Any(ExportPortalRegistrations request)
		{
			var registrations = OrderRepository.GetAllPortalRegistrations(DbContext);

			// With nothing to export, no message is sent and an empty response is returned.
			if(registrations.IsNullOrEmpty())
			{
				return new ExportPortalRegistrationsResponse();
			}

			registrations.ForEach(pr =>
			{
				pr.PersonId = State.GlobalizePersonId(pr.PersonId.LocalId);
				pr.CourseId = State.GlobalizeCourseId(pr.CourseId.LocalId);
				pr.RegistrationId = State.GlobalizeId(GlobalId.InternalRegistrationsType, pr.RegistrationId.LocalId);
				pr.VendorId = State.VendorId;
				pr.ImportedAt = DateTime.Now;
			});

			// The grouping key becomes the dictionary key, so each portal vendor appears once
			// together with all its registrations.
			var portalRegistrations = registrations.GroupBy(pr => pr.PortalVendorId).ToDictionary(group => group.Key, group => group.ToList());
			request.PortalRegistrations = portalRegistrations;
			log.Debug("Export portal registrations ...");

			ExportPortalRegistrationsResponse response = new ExportPortalRegistrationsResponse();

			foreach(var vendor in portalRegistrations.Keys)
			{
				log.Info($"PortalRegistrationExport - Exporting {portalRegistrations[vendor].Count} Registrations for Portal {vendor}.");
			}
			using(var stopWatch = new StopWatchContext("PortalRegistrationExport"))
			{
				// This check sits outside the try blocks, so a missing message factory throws to
				// the caller instead of being logged.
				_exportMessageFactory.ThrowIfNull("MQ-Server not configured for export.");

				try
				{
					using(var exportMessageProducer = _exportMessageFactory.CreateProducer())
					{
						// The upload credentials from configuration travel inside the request
						// itself.
						request.Username = ConfigurationManager.Settings.ExportOptions.UploadUserName;
						request.Password = ConfigurationManager.Settings.ExportOptions.UploadPassword;
						try
						{
							// Waits up to 60000 ms for the reply. A timeout or any other failure
							// is only logged, which leaves response as the empty instance created
							// above.
							response = exportMessageProducer.Rpc<ExportPortalRegistrations, ExportPortalRegistrationsResponse>("mx.servicestack", "portal_registrations_export", request, default(CancellationToken), 60000, true);
							if(response != null && !response.ExportResults.IsNullOrEmpty())
							{
								foreach(var vendor in response.ExportResults.Keys)
								{
									log.Info($"PortalRegistrationImport - Import for vendor {vendor} was {(response.ExportResults[vendor] ? " " : "not ")}successful.");
								}
							}
							else
							{
								log.Error("PortalRegExport recieved no response");
							}
						}
						catch(TimeoutException)
						{
							log.Error("API did not respond in time");
						}
						catch(Exception ex)
						{
							log.Error("Import could not be sent" + ex.Message, ex);
						}
						finally
						{
							stopWatch.Measure("ApiResponse");
						}
					}
				}
				catch(Exception e)
				{
					log.Error("Could not import Request:" + e?.Message, e);
				}
			}

			// Only vendors that report true have their registrations marked. With results A true
			// and B false, the local ids of A's registrations are passed on, and B's stay unmarked
			// for a later export.
			if(response != null && !response.ExportResults.IsNullOrEmpty())
			{
				if(response.ExportResults.Any(r => r.Value))
				{
					var exportedRegistrationIds = registrations.Where(pr => pr.PortalVendorId.IsIn(response.ExportResults.Where(r => r.Value).Select(er => er.Key).ToArray()))
						.Select(pr => pr.RegistrationId.LocalId.ToLong()).ToList();
					OrderRepository.MarkPortalRegistrationExports(DbContext, exportedRegistrationIds);
				}
			}	
			return response;
		}

		public ImportPortalRegistrationsResponse Any(ImportPortalRegistrations request)
		{
			// Success stays false when the request is null or carries no registrations, and the
			// database is not touched.
			bool success = false;
			if(request != null && !request.PortalRegistrations.IsNullOrEmpty())
			{
				success = OrderRepository.ImportPortalRegistrations(DbContext, request.PortalRegistrations);
			}

			return new ImportPortalRegistrationsResponse()
			{
				Success = success
			};
		}

		public FixCorruptBankDataResponse Any(FixCorruptBankData request)
		{
			// LIKE matches raw text, so the rows are narrowed again below to those whose parsed
			// BankAccountId is exactly "0".
			var orders = DbContext.Connection.Select<InternalOrder>("select * from item_orders where paymentdetails like '%bankAccountId:0%'");

			log.DebugFormat("{0} records with corrupt bankdata", orders.Count);

			var response = new FixCorruptBankDataResponse();
			foreach(var order in orders.Where(x => x.PaymentDetails.BankAccountId == "0"))
			{
				// The order's stored mail supplies the bank account the order was placed with.
				// Orders without such a mail, or whose context is not a booking confirmation with
				// a bank account, are skipped without being counted.
				var eMail = DbContext.Connection.Single<SendEmail>(x => x.DataContextId == order.Id);

				if(eMail != null)
				{
					// The stored context text is deserialized back to its recorded type with the
					// database dialect's string serializer.
					var obj = DbContext.ConnectionFactory.DialectProvider.StringSerializer.DeserializeFromString(eMail.DataContext.ToString(), eMail.DataContextType);
					var datacontext = obj as BookingConfirmationMailContext;
					if(datacontext != null && datacontext.Order.BankAccount != null)
					{
						try
						{
							DbContext.Connection.LoadReferences(order);
							var userAccount = UserAccountRepository.GetUserAccountById(DbContext, order.UserAccountId);
							// An account already on the user that IsSame matches is reused.
							// Otherwise the account from the mail is stored for the user, and its
							// Id is written to the order.
							var existingBankAccount = userAccount.BankAccounts.IsNullOrEmpty() ? null : userAccount.BankAccounts.FirstOrDefault(x => x.IsSame(datacontext.Order.BankAccount));

							if(existingBankAccount != null)
							{
								order.PaymentDetails.BankAccountId = existingBankAccount.Id;
								OrderRepository.SaveOrder(DbContext, order);
								log.Debug("Saved corrupt BankData: Add bankAccountId to order.");

								response.ExistingBankAccountsCount++;
							}
							else
							{
								var bankaccount = datacontext.Order.BankAccount;
								var person = datacontext.Order.BankAccountHolderPerson;
								bankaccount.DbChangeAction = DbChangeAction.insert;
								UserAccountRepository.SetBankAccount(DbContext, userAccount, bankaccount, person);
								order.PaymentDetails.BankAccountId = bankaccount.Id;
								OrderRepository.SaveOrder(DbContext, order);
								log.Debug("Saved corrupt BankData: Created new bank account.");

								response.BankAccountsCreatedCount++;
							}
						}
						catch(Exception ex)
						{
							// A failure on one order is counted and logged, and the loop continues
							// with the next order.
							log.Error("Could not repair order (id={0}): {1}".Fmt(order.Id, ex.Message), ex);
							response.Errors++;
						}
					}
				}
			}
			return response;
		}

		public AddAttachmentResponse Any(AddAttachment request)
		{
			// Each listed field must be non-null; the temporary attachment is then created from
			// Data64, Attachment and Ocr.
			request.ThrowIfNull(nameof(request));
			request.Data64.ThrowIfNull(nameof(request.Data64));
			request.Purpose.ThrowIfNull(nameof(request.Purpose));
			request.FileName.ThrowIfNull(nameof(request.FileName));
			request.PersonId.ThrowIfNull(nameof(request.PersonId));

			var attachmentInfo = AttachmentService.AddTempAttachment(request.Data64, request.Attachment, request.Ocr);

			return new AddAttachmentResponse()
			{
				Attachment = attachmentInfo
			}; 			
		}

		public DeleteAttachmentResponse Any(DeleteAttachment request)
		{
			request.ThrowIfNull(nameof(request));
			request.Id.ThrowIfNullOrEmpty(nameof(request.Id));

			AttachmentService.DeleteTempAttachmentsById(request.Id);

			return new DeleteAttachmentResponse();
		}

		/// <summary>
		/// Lends this service's DbContext to a resolved BulkNotificationService. Disposing the
		/// returned context detaches the DbContext again before disposing the service, so the
		/// DbContext is only shared for as long as the wrapper lives.
		/// </summary>
		private DisposableCtx<BulkNotificationService> GetBulkMailService()
		{
			var bulkMailService = TryResolve<BulkNotificationService>();
			bulkMailService.DbContext = DbContext;
			return new DisposableCtx<BulkNotificationService>(bulkMailService, () =>
			{
				bulkMailService.DbContext = null;
				bulkMailService.Dispose();
			});
		}

		/// <summary>
		/// Queues the conversion confirmation to the user and a log mail to the administrators,
		/// both built from the same context and tied to the registration id.
		/// </summary>
		private void SendBalanceToCouponConversionMails(IOrmLiteDbContext dbContext, UserAccount userAccount, string mailTo, decimal balance, Coupon coupon, int internalRegistrationId)
		{
			var mailcontext = new BalanceToCouponConversionContext()
			{
				CourseId = ConfigurationManager.Settings.UserAccountOptions.BalanceConversionCouponCourseId,
				MailTo = mailTo,
				UserAccount = userAccount,
				Coupon = coupon,
				Amount = balance,
				InternalRegistrationId = internalRegistrationId
			};

			// adress user
			var mailToUser = new SendEmail
			{
				Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
				TemplateName = "balance_to_coupon_confirmation.tmpl",
				DataContext = mailcontext,
				DataContextType = typeof(BalanceToCouponConversionContext),
				DataContextId = internalRegistrationId
			};

			AsyncEmailService.SendAsync(mailToUser);

			// adress admin
			var mailAdmin = new SendEmail
			{
				Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
				TemplateName = "balance_to_coupon_log.tmpl",
				DataContext = mailcontext,
				DataContextType = typeof(BalanceToCouponConversionContext),
				DataContextId = internalRegistrationId
			};

			NotificationManager.Notify("success.balanceconversion.log.", mailAdmin);
		}

		private class AcceptEpaymentResult
		{
			public bool CancelledReservationRequest { get; set; }
		}

		/// <summary>
		/// Static, so order ids claimed by CheckIfAlreadyProcessed are visible to every
		/// BookingService instance; only the keys matter, and the value stored in the shown code is
		/// always 1.
		/// </summary>
		private static readonly ConcurrentDictionary<string, int> s_pendingOrders = new ConcurrentDictionary<string, int>();
		private static readonly ConcurrentDictionary<string, int> s_pendingPayments = new ConcurrentDictionary<string, int>();

		private static readonly object s_orderSyncLock = new object();
	}
}
