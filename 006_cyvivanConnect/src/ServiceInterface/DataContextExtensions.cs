/*
 * Builds the data contexts that mail and PDF templates render, both from real orders, accounts and
 * statistics and from sample data for template previews. A booking context can be expanded lazily
 * into one context per order detail, per attendant, per registration id or per coupon, and
 * GetSubContexts picks the expansion that fits an attachment scope. For previews,
 * CreateDummyMailContext routes by template name to private builders that assemble a sample
 * account, courses and an order in memory. EnsureDynamicReportData rewrites a report's parameter
 * dictionary in place, coercing values to each filter's type and adding defaults for missing ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Stateless extension helpers; apart from TrySetSessionSummary and EnsureDynamicReportData,
	/// which mutate their argument, every method only builds and returns new objects or yields from
	/// its input.
	/// </summary>
	public static class DataContextExtensions
	{
		/// <summary>
		/// Returns true only when it actually assigned a summary. A context that already has a
		/// Session, a non-mail object, or missing session data all give false with a null summary;
		/// an existing session is not handed back through the out parameter.
		/// </summary>
		public static bool TrySetSessionSummary(this object obj, out SessionSummary summary)
		{
			// Because of short-circuit evaluation, session data is only fetched once the object is
			// known to be a mail context with no session yet.
			if (obj is IMailContext mailContext && mailContext.Session == null && AuthExtensions.TryGetSessionData(out SessionData sessionData)
			)
			{
				summary = SessionSummary.From(sessionData);
				mailContext.Session = summary;
				return true;
			}

			summary = null;
			return false;
		}

		/// <summary>
		/// Lazy iterator, so nothing runs and no exception is thrown until the result is
		/// enumerated. A context that is not a booking confirmation yields itself once for every
		/// supported scope. A booking confirmation is expanded per scope instead, and the summary
		/// scope always yields the context unchanged.
		/// </summary>
		public static IEnumerable<IMailContext> GetSubContexts(this IMailContext dataContext, AttachmentScope scope)
		{
			switch (scope)
			{
				case AttachmentScope.internal_registration:
					// if requested ctx is BookingConfirmationCtx or inheriting classes - we can return InternalRegistrationContexts
					if (dataContext is BookingConfirmationMailContext bc)
					{
						// The flags (true, false) include submodule details and leave main modules
						// out, the same choice as the attendant and order-detail scopes below.
						foreach (var irc in bc.CreateInternalRegistrationContext(true, false))
						{
							yield return irc;
						}
					}
					else
					{
						yield return dataContext;
					}

					break;

				case AttachmentScope.coupon:
					// if requested ctx is BookingConfirmationCtx or inheriting classes - we can return CouponDetailsConfirmationContexts
					if (dataContext is BookingConfirmationMailContext bc2)
					{
						// CreateCouponContext yields a context that is already a coupon context as
						// it is, so a coupon context is never expanded a second time.
						foreach (var ccc in bc2.CreateCouponContext())
						{
							yield return ccc;
						}
					}
					else
					{
						yield return dataContext;
					}

					break;
				case AttachmentScope.attendant:
					// if requested ctx is BookingConfirmationCtx or inheriting classes - we can return AttendantConfirmationContexts
					if (dataContext is BookingConfirmationMailContext bc3)
					{
						foreach (var ac in bc3.CreateAttendantConfirmationContext(true, false))
						{
							yield return ac;
						}
					}
					else
					{
						yield return dataContext;
					}

					break;
				case AttachmentScope.orderdetail:
					// if requested ctx is BookingConfirmationCtx or inheriting classes - we can return OrderDetailConfirmationContexts
					if (dataContext is BookingConfirmationMailContext bc4)
					{
						foreach (var odc in bc4.CreateOrderDetailsConfirmationContext(true, false))
						{
							yield return odc;
						}
					}
					else
					{
						yield return dataContext;
					}

					break;
				// One context for the whole booking, whatever its type.
				case AttachmentScope.summary:
					yield return dataContext;
					break;
				default:
					// Any scope value outside the five handled ones throws here. Because of the
					// iterator, the throw happens on the first MoveNext and not at the call.
					throw new NotSupportedException(
						"Could not generate pdf attachment. Attachment scope '{0}' not supported.".Fmt(scope));
			}
		}

		/// <summary>
		/// MailTo, Institution and Settings stay unset here; callers fill them in. A null
		/// changeActions is stored as null.
		/// </summary>
		public static UserAccountChangedMailContext CreateUserAccountChangedMailContext(this UserAccount userAccount, string changeActions = null)
		{
			return new UserAccountChangedMailContext
			{
				UserAccount = userAccount,
				ChangeActions = changeActions
			};
		}

		/// <summary>
		/// Always returns a context with fresh MailSettings. With a null order, Order and MailTo
		/// stay unset instead of throwing. The recipient address is the first element of the tuple
		/// returned by GetConfirmationMailRecipient.
		/// </summary>
		public static BookingConfirmationMailContext CreateBookingNotificationDataContext(
			this InternalOrder internalOrder, NotificationOptions options)
		{
			BookingConfirmationMailContext dataContext = new BookingConfirmationMailContext
			{
				Settings = new MailSettings()
			};

			if (internalOrder != null)
			{
				dataContext.Order = internalOrder;
				var receipientPerson = internalOrder.GetConfirmationMailRecipient(options);
				dataContext.MailTo = receipientPerson.Item1;
			}

			return dataContext;
		}

		/// <summary>
		/// The recipient comes from the first order only. A null list leaves Orders and MailTo
		/// unset, while an empty, non-null list makes First() throw InvalidOperationException.
		/// </summary>
		public static BookingConfirmationPortalOverviewMailContext CreateBookingConfirmationOverviewMailContext(
			this List<InternalOrder> internalOrders, string tan, NotificationOptions options)
		{
			BookingConfirmationPortalOverviewMailContext dataContext = new BookingConfirmationPortalOverviewMailContext
			{
				Tan = tan,
				Settings = new MailSettings()
			};

			if (internalOrders != null)
			{
				dataContext.Orders = internalOrders;
				var receipientPerson = internalOrders.First().GetConfirmationMailRecipient(options);
				dataContext.MailTo = receipientPerson.Item1;
			}

			return dataContext;
		}

		/// <summary>
		/// Ids of zero or below throw ArgumentException. An attendant matches when its string
		/// InternalId equals the id's ToString(), so id 42 matches "42". The id must belong to some
		/// attendant of the order; otherwise theOrderDetail is null and the object initializer
		/// below throws when it reads Course.
		/// </summary>
		public static RegistrationCancellationMailContext CreateRegistrationCancellationMailContext(
			this InternalOrder internalOrder, RegistrationCancellation req)
		{
			if (req.InternalRegistrationId <= 0)
			{
				throw new ArgumentException();
			}

			var theOrderDetail = internalOrder.OrderDetails
				.Where(od => od.Attendants.Any(att => att.InternalId == req.InternalRegistrationId.ToString()))
				.FirstOrDefault();

			// In OutStandingFees, subtraction binds tighter than ??, so the value is (TotalFee -
			// AmountPaid) ?? 0. A total of 60 with 25 paid gives 35, and if either operand is null
			// the lifted subtraction is null and the result becomes 0. The attendee is looked up
			// with the same string comparison as above.
			return new RegistrationCancellationMailContext
			{
				MailTo = internalOrder.UserAccount.GetUserMail(false),
				VirtualOrder = internalOrder,
				Course = theOrderDetail.Course,
				Attendee = theOrderDetail.Attendants
					.Where(att => att.InternalId == req.InternalRegistrationId.ToString()).FirstOrDefault(),
				UserAccount = internalOrder.UserAccount,
				OutStandingFees = theOrderDetail.Fees.TotalFee - theOrderDetail.Fees.AmountPaid ?? 0,
				Note = req.Note
			};
		}

		/// <summary>
		/// Not an extension method, and unlike the booking builders it sets no MailSettings. A null
		/// order gives an empty context. MailTo is set only when a ConfirmReservationPerson exists,
		/// using that person's email entry via GetNonEmptyContactValue.
		/// </summary>
		public static ConfirmReservationContext CreateConfirmReservationContext(InternalOrder internalOrder)
		{
			ConfirmReservationContext dataContext = new ConfirmReservationContext();
			if (internalOrder != null)
			{
				dataContext.Order = internalOrder;
				if (internalOrder.ConfirmReservationPerson != null)
				{
					dataContext.MailTo = internalOrder.ConfirmReservationPerson.GetNonEmptyContactValue(ContactEntryType.email);
				}
			}

			return dataContext;
		}

		/// <summary>
		/// Splits rows into guest and registered-user counts. Completed and Unknown count as OK,
		/// Failed and PartiallyFailed as errors, and any other status is ignored. One-way rows are
		/// excluded everywhere. For example, rows (Completed, guest, 3), (Unknown, guest, 2),
		/// (Failed, user, 1) and (Completed, guest, one-way, 5) give GuestOk 5, UserErr 1, AllOk 5
		/// and AllErr 1. Each sum of Count is cast to int.
		/// </summary>
		public static OrderStatisticsMailContext CreateOrderStatisticsMailContext(
			this List<OrderStats> orderStats,
			List<OrderStats> orderStatsLast,
			IntervalType intervalType)
		{
			var gOk = (int)orderStats
				.Where(c =>
					c.BookingStatus == BookingStatus.Completed ||
					c.BookingStatus == BookingStatus.Unknown)
				.Where(c => c.Guest == true && c.OneWay == false)
				.Sum(x => x.Count);
			var gErr = (int)orderStats
				.Where(c =>
					c.BookingStatus == BookingStatus.Failed ||
					c.BookingStatus == BookingStatus.PartiallyFailed)
				.Where(c => c.Guest == true && c.OneWay == false)
				.Sum(x => x.Count);
			var uOk = (int)orderStats
				.Where(c =>
					c.BookingStatus == BookingStatus.Completed ||
					c.BookingStatus == BookingStatus.Unknown)
				.Where(c => c.Guest == false && c.OneWay == false)
				.Sum(x => x.Count);
			var uErr = (int)orderStats
				.Where(c =>
					c.BookingStatus == BookingStatus.Failed ||
					c.BookingStatus == BookingStatus.PartiallyFailed)
				.Where(c => c.Guest == false && c.OneWay == false)
				.Sum(x => x.Count);


			// The same eight filters applied to the comparison period, so Current and Last can be
			// compared figure by figure.
			var gOkLast = (int)orderStatsLast
				.Where(c =>
					c.BookingStatus == BookingStatus.Completed ||
					c.BookingStatus == BookingStatus.Unknown)
				.Where(c => c.Guest == true && c.OneWay == false)
				.Sum(x => x.Count);
			var gErrLast = (int)orderStatsLast
				.Where(c =>
					c.BookingStatus == BookingStatus.Failed ||
					c.BookingStatus == BookingStatus.PartiallyFailed)
				.Where(c => c.Guest == true && c.OneWay == false)
				.Sum(x => x.Count);
			var uOkLast = (int)orderStatsLast
				.Where(c =>
					c.BookingStatus == BookingStatus.Completed ||
					c.BookingStatus == BookingStatus.Unknown)
				.Where(c => c.Guest == false && c.OneWay == false)
				.Sum(x => x.Count);
			var uErrLast = (int)orderStatsLast
				.Where(c =>
					c.BookingStatus == BookingStatus.Failed ||
					c.BookingStatus == BookingStatus.PartiallyFailed)
				.Where(c => c.Guest == false && c.OneWay == false)
				.Sum(x => x.Count);

			// The All figures are plain sums of the guest and user figures; they are never counted
			// from the rows separately.
			return new OrderStatisticsMailContext
			{
				Current = new OrderNumbers
				{
					GuestOk = gOk,
					GuestErr = gErr,
					UserOk = uOk,
					UserErr = uErr,
					AllOk = uOk + gOk,
					AllErr = uErr + gErr,
				},
				Last = new OrderNumbers
				{
					GuestOk = gOkLast,
					GuestErr = gErrLast,
					UserOk = uOkLast,
					UserErr = uErrLast,
					AllOk = uOkLast + gOkLast,
					AllErr = uErrLast + gErrLast,
				},
				Interval = intervalType
			};
		}

		/// <summary>
		/// Lazy; a null context yields nothing. A context that already targets one order detail is
		/// expanded from that detail alone. Otherwise every detail of the order is walked. Non-main
		/// details are always yielded, main modules only when showMainModule is set, and with
		/// showSubmodules a main module's sub-details follow it. With (true, false), an order
		/// holding main module M with subs S1 and S2, then plain detail P, yields S1, S2, P.
		/// </summary>
		public static IEnumerable<OrderDetailsConfirmationContext> CreateOrderDetailsConfirmationContext(
			this IHasOrderContext bc,
			bool showSubmodules,
			bool showMainModule)
		{
			if (bc == null)
			{
				yield break;
			}

			if (bc is IHasOrderDetailContext hasOrderDetail)
			{
				// This branch reads OrderDetail without a null check, so an order-detail context
				// must carry a detail.
				if (!hasOrderDetail.OrderDetail.IsMainModule || showMainModule)
				{
					yield return new OrderDetailsConfirmationContext
					{
						Institution = hasOrderDetail.Institution,
						MailTo = hasOrderDetail.MailTo,
						Order = hasOrderDetail.Order,
						OrderDetail = hasOrderDetail.OrderDetail,
					};
				}

				if (hasOrderDetail.OrderDetail.IsMainModule && showSubmodules)
				{
					foreach (var od in hasOrderDetail.OrderDetail.GetSubOrderDetails())
					{
						yield return new OrderDetailsConfirmationContext
						{
							Institution = hasOrderDetail.Institution,
							MailTo = hasOrderDetail.MailTo,
							Order = hasOrderDetail.Order,
							OrderDetail = od,
						};
					}
				}
			}
			else if (bc.Order != null && bc.Order.OrderDetails.NotNullOrEmpty())
			{
				foreach (var orderDetail in bc.Order.OrderDetails)
				{
					if (!orderDetail.IsMainModule || showMainModule)
					{
						yield return new OrderDetailsConfirmationContext
						{
							Institution = bc.Institution,
							MailTo = bc.MailTo,
							Order = bc.Order,
							OrderDetail = orderDetail,
						};
					}

					if (orderDetail.IsMainModule && showSubmodules)
					{
						foreach (var od in orderDetail.GetSubOrderDetails())
						{
							yield return new OrderDetailsConfirmationContext
							{
								Institution = bc.Institution,
								MailTo = bc.MailTo,
								Order = bc.Order,
								OrderDetail = od,
							};
						}
					}
				}
			}
		}

		/// <summary>
		/// Lazy; a null context yields nothing. The interface checks run from the most specific
		/// down: an attendant context yields at most its own attendant, an order-detail context
		/// yields the attendants of that detail and its submodules, and a plain order context
		/// covers all details. A type that implements both interfaces is handled as an attendant
		/// context. Submodule details are reached through SubModules2, where Safe() treats null
		/// lists as empty.
		/// </summary>
		public static IEnumerable<AttendantConfirmationContext> CreateAttendantConfirmationContext(
			this IHasOrderContext bc,
			bool showSubmodules,
			bool showMainModule)
		{
			if (bc == null)
			{
				yield break;
			}

			if (bc is IHasAttendantContext hasAttendant)
			{
				// Nothing is yielded unless both the detail and the attendant are set; the flags
				// play no part here.
				if (hasAttendant.OrderDetail != null && hasAttendant.Attendant != null)
				{
					yield return new AttendantConfirmationContext
					{
						Institution = hasAttendant.Institution,
						MailTo = hasAttendant.MailTo,
						Order = hasAttendant.Order,
						OrderDetail = hasAttendant.OrderDetail,
						Attendant = hasAttendant.Attendant,
					};
				}
			}
			else if (bc is IHasOrderDetailContext hasOrderDetail)
			{
				// The submodule expansion is nested inside this check, so a main module without
				// attendants of its own contributes no submodule attendants in this branch.
				if (hasOrderDetail.OrderDetail != null && hasOrderDetail.OrderDetail.Attendants.NotNullOrEmpty())
				{
					if (!hasOrderDetail.OrderDetail.IsMainModule || showMainModule)
					{
						foreach (var att in hasOrderDetail.OrderDetail.Attendants)
						{
							yield return new AttendantConfirmationContext
							{
								Institution = hasOrderDetail.Institution,
								MailTo = hasOrderDetail.MailTo,
								Order = hasOrderDetail.Order,
								OrderDetail = hasOrderDetail.OrderDetail,
								Attendant = att,
							};
						}
					}

					if (hasOrderDetail.OrderDetail.IsMainModule && showSubmodules)
					{
						// Safe() covers null SubModules2 and null OrderDetails lists, but each
						// sub-detail's Attendants list is enumerated directly.
						foreach (var subOd in hasOrderDetail.OrderDetail.SubModules2.Safe().SelectMany(smod =>
							         smod.OrderDetails.Safe()))
						foreach (var att in subOd.Attendants)
						{
							yield return new AttendantConfirmationContext
							{
								Institution = hasOrderDetail.Institution,
								MailTo = hasOrderDetail.MailTo,
								Order = hasOrderDetail.Order,
								OrderDetail = subOd,
								Attendant = att,
							};
						}
					}
				}
			}
			else if (bc.Order != null)
			{
				foreach (var subOd in bc.Order.OrderDetails)
				{
					if (subOd.Attendants.NotNullOrEmpty() && (!subOd.IsMainModule || showMainModule))
					{
						foreach (var att in subOd.Attendants)
						{
							yield return new AttendantConfirmationContext
							{
								Institution = bc.Institution,
								MailTo = bc.MailTo,
								Order = bc.Order,
								OrderDetail = subOd,
								Attendant = att,
							};
						}
					}

					if (subOd.IsMainModule && showSubmodules)
					{
						foreach (var subOd2 in subOd.SubModules2.Safe().SelectMany(smod => smod.OrderDetails.Safe()))
						{
							foreach (var att in subOd2.Attendants)
							{
								yield return new AttendantConfirmationContext
								{
									Institution = bc.Institution,
									MailTo = bc.MailTo,
									Order = bc.Order,
									OrderDetail = subOd2,
									Attendant = att,
								};
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds on the attendant expansion with the same flags and yields one registration
		/// context per id returned by GetBelegIds. An attendant with no ids yields nothing, and one
		/// with two ids yields two contexts that differ only in InternalId.
		/// </summary>
		public static IEnumerable<InternalRegistrationContext> CreateInternalRegistrationContext(
			this IHasOrderContext bc,
			bool showSubmodules,
			bool showMainModule)
		{
			var attCtxs = CreateAttendantConfirmationContext(bc, showSubmodules, showMainModule);
			foreach (var attCtx in attCtxs)
			{
				foreach (var belId in attCtx.Attendant.GetBelegIds())
				{
					// ServiceStack's ConvertTo makes a new object and maps the matching properties
					// onto it, so each registration context is separate from the others.
					var newIrc = attCtx.ConvertTo<InternalRegistrationContext>();
					newIrc.InternalId = belId;
					yield return newIrc;
				}
			}
		}

		/// <summary>
		/// Lazy. A null context or one without an Order yields nothing. A context that already is a
		/// coupon context is yielded alone. Otherwise one context is yielded per coupon, per
		/// attendant, per coupon-type order detail. The preview order, with two coupon attendants
		/// holding one coupon each, gives two.
		/// </summary>
		public static IEnumerable<CouponDetailsConfirmationContext> CreateCouponContext(this BookingConfirmationMailContext bc)
		{
			if (bc != null && bc.Order != null)
			{
				switch (bc)
				{
					case CouponDetailsConfirmationContext dc:
						yield return dc;
						break;
					default:
					{
						var ods = bc.Order.GetOrderDetailsOfType(OrderDetailType.Coupon);
						foreach (var orderDetail in ods)
						{
							foreach (var attendant in orderDetail.Attendants)
							{
								foreach (var coupon in attendant.Coupons)
								{
									yield return new CouponDetailsConfirmationContext
									{
										Institution = bc.Institution,
										MailTo = bc.MailTo,
										Order = bc.Order,
										OrderDetail = orderDetail,
										Attendant = attendant,
										Coupon = coupon,
									};
								}
							}
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// The template name is matched case-insensitively against the checks below in this order,
		/// and the first match wins. A name containing both "mandat" and "booking" therefore takes
		/// the mandate path. "bulk_" must be a prefix, while the other checks accept the text
		/// anywhere in the name. Any name that matches no check gets a plain general message.
		/// </summary>
		public static IMailContext CreateDummyMailContext(
			this ITemplatePreviewRequest request, IConfigurationManager configManager, cyvivanConnectState state, Func<ITemplatePreviewRequest, BookingConfirmationMailContext> loadFromDb)
		{
			if (request.Name.ToLower().Contains("mandat"))
			{
				// With this option set, mandate templates are previewed with booking data: the
				// loaded booking if the callback returns one, otherwise the sample booking.
				if (configManager.Settings.MandateOptions.DontSendMailMandateRequest)
				{
					return loadFromDb(request) ?? createDummyBookingMailContext(request, configManager.Institution, state);
				}

				return createDummyMandateContext(configManager.Institution, state);
			}

			if (request.Name.ToLower().Contains("lecturer_billing"))
			{
				return createDummyLecturerBillingMailContext(configManager.Institution, state);
			}

			if (request.Name.StartsWith("bulk_", StringComparison.OrdinalIgnoreCase))
			{
				return CreateDummyDynamicMailContext(request.Name, configManager.Institution, state);
			}

			if (request.Name.ToLower().Contains("booking") ||
				request.Name.ToLower().Contains("reservation") ||
				request.Name.ToLower().Contains("epayment"))
			{
				// If loadFromDb returns null, ?. makes the whole left side null and ?? falls back
				// to the first attendant context of the sample booking. A loaded booking with no
				// attendants makes First() throw instead of falling back.
				return loadFromDb(request)?.CreateAttendantConfirmationContext(true, false).First() ?? createDummyBookingMailContext(request, configManager.Institution, state).CreateAttendantConfirmationContext(true, false).First();
			}

			if (request.Name.ToLower().Contains("request_user_delete"))
			{
				return new DeleteUserAccountMailContext
				{
					Institution = configManager.Institution,
					MailTo = "info@musterfirma.example",
					UserEmail = "max.mustermann@musterfirma.example",
					UserFirstName = "Max",
					UserLastName = "Mustermann",
					PersonNumber = "1223"
				};
			}

			if (request.Name.ToLower().Contains("useraccount_changed"))
			{
				return createDummyUseraccountChangedContext(configManager.Institution, state);
			}

			if (request.Name.ToLower().Contains("balance_to_coupon"))
			{
				return createDummyBalanceToCouponContext(configManager.Institution, state);
			}

			// Catch-all for every other template name; only this branch takes its settings from
			// configManager.CreateMailSettings.
			return new GeneralMailContext
			{
				MailTo = "martin@mustermann.example", Institution = configManager.Institution,
				Settings = configManager.CreateMailSettings(), Subject = "Testnachricht",
				Body = "Dies ist eine Testnachricht." + Environment.NewLine + "Gruß" + Environment.NewLine +
					   "Musterfirma GmbH"
			};
		}

		/// <summary>
		/// The conversion amount equals the coupon's total and remaining credit, so the preview
		/// shows a fully unused coupon.
		/// </summary>
		private static IMailContext createDummyBalanceToCouponContext(Institution institution, cyvivanConnectState state)
		{
			UserAccount userAccount = createDummyUseraccount(state);

			return new BalanceToCouponConversionContext
			{
				MailTo = userAccount.GetUserMail(),
				Institution = institution,
				UserAccount = userAccount,
				Amount = 30m,
				CourseId = "GUTSCHEIN22",
				InternalRegistrationId = 1337,
				Coupon = new Coupon
				{
					TotalCredit = 30m,
					RemainingCredit = 30m,
					ExpirationDate = DateTime.Now.AddYears(2),
					Number = "0012",
					VerificationCode = "abc",
					Note = "Guthabenumwandlung",
					Recipient = "Guthaben"
				}
			};
		}

		/// <summary>
		/// Data is filled with a nested collection initializer, which calls the indexer on the
		/// dictionary the DynamicMailContext already holds, so that dictionary must exist after
		/// construction. The course added afterwards also puts its id into Data["CourseId"].
		/// </summary>
		public static DynamicMailContext CreateDummyDynamicMailContext(string reportName, Institution inst, cyvivanConnectState state)
		{
			var parameters = new DynamicMailContext
			{
				Data =
				{
					["FirstName"] = "Martin",
					["LastName"] = "Mustermann",
					["MailTo"] = "info@musterfirma.example",
					["PersonId"] = state.GlobalizePersonId("001"),
					["Salutation"] = "Sehr geehrter Herr Mustermann",
				}
			};

			var course = CreateDummyCourse(state, "001");
			parameters.Data["CourseId"] = course.CourseId;

			parameters.Course = course;
			parameters.Institution = inst;

			return parameters;
		}

		/// <summary>
		/// A null or empty type name, and any name that does not contain BillingRequestMailContext,
		/// falls back to the booking sample for the given scope. Because the check uses Contains, a
		/// namespace-qualified type name also matches.
		/// </summary>
		public static IMailContext CreateDummyContextByContextType(
			string dataContextType,
			AttachmentScope scope,
			string reportName, Institution inst, cyvivanConnectState state)
		{
			if (dataContextType.IsNullOrEmpty())
			{
				return CreateDummyBookingConfirmationMailContext(scope, reportName, inst, state);
			}

			if (dataContextType.Contains(nameof(BillingRequestMailContext)))
			{
				return createDummyLecturerBillingMailContext(inst, state);
			}

			return CreateDummyBookingConfirmationMailContext(scope, reportName, inst, state);
		}

		/// <summary>
		/// Works per filter in two phases. First an existing value is converted to the filter's
		/// type, and a value that fails to parse is removed. Then any filter still missing gets its
		/// default. The dictionary is created if null. Because of this order, an unparsable value
		/// ends up replaced by the default instead of being kept.
		/// </summary>
		public static void EnsureDynamicReportData(Connect.ServiceModel.IHasDynamicReportData reportDataCtx, List<InternalReportFilter> dynamicReportDataFilters)
		{
			if (reportDataCtx.DynamicReportData == null)
			{
				reportDataCtx.DynamicReportData = new Dictionary<string, object>();
			}

			foreach (var filter in dynamicReportDataFilters)
			{
				if (reportDataCtx.DynamicReportData.ContainsKey(filter.Id))
				{
					// A stored null becomes a null string. Parsing then fails for the typed
					// filters, so they fall back to their defaults, and untyped filters keep null.
					var tmp = reportDataCtx.DynamicReportData[filter.Id]?.ToString();
					if (filter.DataType == ReportFilterDataType.boolean)
					{
						if (bool.TryParse(tmp, out var result))
						{
							reportDataCtx.DynamicReportData[filter.Id] = result;
						}
						else
						{
							// if parse fails, set again to null, so that ensure default filter part gets executed to set defaults
							reportDataCtx.DynamicReportData.Remove(filter.Id);
						}
					}
					else if (filter.DataType == ReportFilterDataType.Decimal)
					{
						// The dot-to-comma swap relies on a current culture whose decimal
						// separator is a comma. Under such a culture "2.5" becomes "2,5" and
						// parses as 2.5, and the value is stored as a double.
						if (double.TryParse(tmp?.Replace(".", ","), out var result))
						{
							reportDataCtx.DynamicReportData[filter.Id] = result;
						}
						else
						{
							// if parse fails, set again to null, so that ensure default filter part gets executed to set defaults
							reportDataCtx.DynamicReportData.Remove(filter.Id);
						}
					}
					else if (filter.DataType == ReportFilterDataType.date)
					{
						if (DateTime.TryParse(tmp, out var result))
						{
							reportDataCtx.DynamicReportData[filter.Id] = result;
						}
						else
						{
							// if parse fails, set again to null, so that ensure default filter part gets executed to set defaults
							reportDataCtx.DynamicReportData.Remove(filter.Id);
						}
					}
					else
					{
						// Numeric and string filters keep the string form, so a stored integer 5
						// becomes "5".
						reportDataCtx.DynamicReportData[filter.Id] = tmp;
					}
				}

				// in case of dynamic reports only - make sure, that we have the default values for all configured dynamic filters
				if (!reportDataCtx.DynamicReportData.ContainsKey(filter.Id))
				{
					if (filter.DataType == ReportFilterDataType.date)
					{
						if (DateTime.TryParse(filter.DefaultValue?.ToString(), out var dt))
						{
							// Date defaults are stored with Local kind: an Unspecified value is
							// relabelled as Local without being shifted, and a UTC value is
							// converted to local time.
							switch (dt.Kind)
							{
								case DateTimeKind.Unspecified:
									reportDataCtx.DynamicReportData.Add(filter.Id, DateTime.SpecifyKind(dt, DateTimeKind.Local));
									break;
								case DateTimeKind.Utc:
									reportDataCtx.DynamicReportData.Add(filter.Id, dt.ToLocalTime());
									break;
								default:
								case DateTimeKind.Local:
									reportDataCtx.DynamicReportData.Add(filter.Id, dt);
									break;
							}
						}
						else
						{
							// An unparsable date default still adds the key with a null value, so
							// the filter is always present after this method.
							reportDataCtx.DynamicReportData.Add(filter.Id, null);
						}
					}
					else if (filter.DataType == ReportFilterDataType.boolean)
					{
						if (bool.TryParse(filter.DefaultValue?.ToString(), out var bul))
						{
							reportDataCtx.DynamicReportData.Add(filter.Id, bul);
						}
						else
						{
							// Unlike dates and decimals, a missing or unparsable boolean default
							// becomes false, not null.
							reportDataCtx.DynamicReportData.Add(filter.Id, false);
						}
					}
					else if (filter.DataType == ReportFilterDataType.Decimal)
					{
						// If DefaultValue is null, the null-conditional skips both ToString and
						// Replace, so TryParse gets null, fails, and the key is stored as null.
						if (double.TryParse(filter.DefaultValue?.ToString().Replace(".", ","), out var dbl))
						{
							reportDataCtx.DynamicReportData.Add(filter.Id, dbl);
						}
						else
						{
							reportDataCtx.DynamicReportData.Add(filter.Id, null);
						}
					}
					else if (filter.DataType == ReportFilterDataType.numeric)
					{
						// Numeric defaults are stored as strings, matching how the conversion
						// phase stores numeric values.
						reportDataCtx.DynamicReportData.Add(filter.Id, filter.DefaultValue?.ToString());
					}
					else
					{
						// Any other filter type stores its default object unchanged.
						reportDataCtx.DynamicReportData.Add(filter.Id, filter.DefaultValue);
					}
				}
			}
		}

		/// <summary>
		/// Always builds a completed, valid sample booking and returns the first element of the
		/// expansion for the scope. First() throws if that expansion is empty. The coupon scope
		/// works because the sample order contains a coupon detail with coupons.
		/// </summary>
		public static IMailContext CreateDummyBookingConfirmationMailContext(
			AttachmentScope scope,
			string reportName, Institution inst, cyvivanConnectState state)
		{
			var bookingCtx = createDummyBookingMailContext(new GetMailPreview
			{
				BookingStatus = BookingStatus.Completed,
				ValidationStatus = ValidationStatus.Valid,
				Name = reportName
			}, inst, state);

			switch (scope)
			{
				case AttachmentScope.summary:
					return bookingCtx;
				case AttachmentScope.internal_registration:
					return bookingCtx.CreateInternalRegistrationContext(true, false).First();
				case AttachmentScope.orderdetail:
					return bookingCtx.CreateOrderDetailsConfirmationContext(true, false).First();
				case AttachmentScope.attendant:
					return bookingCtx.CreateAttendantConfirmationContext(true, false).First();
				case AttachmentScope.coupon:
					return bookingCtx.CreateCouponContext().First();
				default:
					throw new NotSupportedException("Scope {0} not supported.".Fmt(scope));
			}
		}

		/// <summary>
		/// Builds a sample booking entirely in memory. Person Id1 is the participant and Id2 is the
		/// account holder and bill-to address. There are two sample courses and three order
		/// details: an application-only course, a waiting-list course and a coupon.
		/// InternalOrder.Create merges the account, the order and the courses, and the request then
		/// chooses the validation and booking states.
		/// </summary>
		private static BookingConfirmationMailContext createDummyBookingMailContext(
			ITemplatePreviewRequest request, Institution inst, cyvivanConnectState state)
		{
			const int cRegularFeeCourse1 = 25;
			const int cRegularFeeCourse2 = 60;
			const int cRegularFeeCoupon = 50;
			const int cRegularFeeCouponBooking = 100;
			// Order total 25 + 60 + 100 = 185. The coupon value of 50 is the face value of the
			// issued coupons and is not part of this sum.
			const int cRegularFeeCouponTotal = cRegularFeeCourse1 + cRegularFeeCourse2 + cRegularFeeCouponBooking;
			// Used below as the RegularFee of both optional items, so they show 1 × 9 and 3 × 9.
			const int cOptionalItemQuantity = 9;

			#region User

			// Create UserAccount
			var account = new UserAccount
			{
				Id = new GlobalId(state.VendorId, GlobalId.PersonType, "Id1"),
				UserName = "MusterUser@Examp",
				PersonList = new List<Person>
				{
					new Person
					{
						Id = new GlobalId(state.VendorId, GlobalId.PersonType, "Id1"),
						FirstName = "Martin",
						LastName = "Müßtermänn-Teilnehmer",
						Gender = "M",
						Salutation = "Sehr geehrter Herr Müßtermänn",
						Street = "Musterstr.",
						StreetNumber = "45a",
						PostalCode = "49716",
						City = "Meppen",
						Country = "Deutschland",
						ContactInformation = new List<ContactEntry>
						{
							new ContactEntry
							{
								Value = "martin.mustermann@example.com",
								Type = ContactEntryType.email,
							},
							new ContactEntry
							{
								Value = "01234 56789",
								Type = ContactEntryType.phone,
							}
						}
					},
					new Person
					{
						Id = new GlobalId(state.VendorId, GlobalId.PersonType, "Id2"),
						FirstName = "Martina",
						LastName = "Mustermann",
						Title = "Prof. Dr. rer. nat.",
						Gender = "W",
						Salutation = "Sehr geehrte Frau Mustermann-KtoInhaber",
						Street = "Musterstr.",
						StreetNumber = "45b",
						PostalCode = "49716",
						City = "Meppen",
						Country = "Deutschland",
						ContactInformation = new List<ContactEntry>
						{
							new ContactEntry
							{
								Value = "martina.mustermann@example.com",
								Type = ContactEntryType.email,
							},
							new ContactEntry
							{
								Value = "01234 5678-70",
								Type = ContactEntryType.phone,
							}
						}
					}
				},
				BankAccounts = new List<BankAccount>
				{
					new BankAccount
					{
						Id = "BankId1",
						BankName = "Sparkasse Emsland",
						AccountHolderId = new GlobalId(state.VendorId, GlobalId.PersonType, "Id2"),
						BankCode = "26650001",
						AccountNumber = "20313",
						Bic = "NOLADE21EMS",
						Iban = "DE95266500010000020313"
					}
				},
				BillingRecipients = new List<BillingRecipient>
				{
					new BillingRecipient
					(
						state.VendorId,
						"Id2",
						"",
						DbChangeAction.none
					)
				},
				LinkedPersons = new List<LinkedPerson>
				{
					new LinkedPerson(new GlobalId(state.VendorId, GlobalId.PersonType, "Id2"), "", DbChangeAction.none)
				}
			};

			#endregion

			#region Course

			// Create Courses
			var course1 = CreateDummyCourse(state, "001");
			var course2 = CreateDummyCourse(state, "002");

			#endregion

			#region OrderDetails

			var od1 = new OrderDetail
			{
				CourseId = "Kurs001".GlobalizeCourseId(state.VendorId),
				RegistrationMode = RegistrationMode.ApplicationOnly,
				Attendants = new List<Attendant>
				{
					new Attendant
						(state.VendorId, "Id1", RegistrationLevel.Normal, 1),
				},
				Note = "Allergisch gegen Erdbeeren. (Nur relevant, falls im Kurs Erdbeeren gegessen werden sollten.)",
				Fees = new CourseFee
				{
					TotalFee = cRegularFeeCourse1,
				}
			};
			// Holds one normal and one waiting-list attendant, so templates can show both
			// registration levels in one detail.
			var od2 = new OrderDetail
			{
				CourseId = "Kurs002".GlobalizeCourseId(state.VendorId),
				RegistrationMode = RegistrationMode.Waiting,
				Attendants = new List<Attendant>
				{
					new Attendant
						(state.VendorId, "Id1", RegistrationLevel.Normal, 1),
					new Attendant
					{
						PersonId = state.GlobalizePersonId("Id2"),
						RegistrationLevel = RegistrationLevel.WaitingList,
						Quantity = 1
					},
				},
				Fees = new CourseFee
				{
					TotalFee = cRegularFeeCourse2,
				}
			};

			// Coupon-type detail with two attendants. Each attendant later gets one coupon, which
			// the coupon expansion needs.
			var od3 = new OrderDetail
			{
				Type = OrderDetailType.Coupon,
				CouponNote = "Testnote",
				CouponValue = cRegularFeeCoupon,
				CourseId = "GUT2015".GlobalizeCourseId(state.VendorId),
				RegistrationMode = RegistrationMode.ApplicationOnly,
				Attendants = new List<Attendant>
				{
					new Attendant(state.VendorId, "Id1", RegistrationLevel.Normal, 1)
					{
						Note =
							"Feld #123 - letzte Tetanusimpfung: 14.06.2017  Feld #124 - Allergien: Nuss"
					},
					new Attendant(state.VendorId, "Id2", RegistrationLevel.Normal, 1)
				},
				Note = "Allergisch gegen Erdbeeren. (Nur relevant, falls im Kurs Erdbeeren gegessen werden sollten.)",
				Fees = new CourseFee
				{
					TotalFee = cRegularFeeCouponBooking,
				}
			};


			#endregion

			// Create Order
			var order = new Order
			{
				OrderId = Guid.NewGuid().ToString(),
				Tan = RandomHelper.GetInt(100, 99999).ToString(),
				Culture = request.Culture,
				Note = "Bitte dies und das beachten... (Notiz vom Teilnehmer)",
				BillToAddressId = state.GlobalizePersonId("Id2"),
				PaymentDetails = new PaymentDetails
				{
					PaymentMethod = PaymentMethod.debit,
					BankAccountId = "BankId1"
				},
				OrderDetails = new List<OrderDetail>
				{
					od1,
					od2,
					od3,
				},
				TotalFees = new CourseFee
				{
					Description = "Summe",
					RegularFee = cRegularFeeCouponTotal,
					Reduction = 0m,
					TotalFee = cRegularFeeCouponTotal,
				},
			};

			// create CourseConfirmationCtx from data of order and accounts
			var vCtx = InternalOrder.Create(account, order, false, false, course1, course2);

			// Indices 0 to 2 address the details in the order od1, od2, od3 were listed. Invalid
			// adds an error to all three; the coupon detail's call passes no person id.
			// PartiallyInvalid adds an error only to the first detail, and anything else marks all
			// three valid.
			vCtx.ValidationStatus = request.ValidationStatus;
			if (request.ValidationStatus == ValidationStatus.Invalid)
			{
				vCtx.OrderDetails[0].AddValidationError(ValidationErrorCode.MeetingMinimumParticipantsLimitNotReached,
					"Kurs001".Globalize(state.VendorId, GlobalId.CourseType),
					"Id1".Globalize(state.VendorId, GlobalId.PersonType), "SomeField",
					"Validation failed due to some unknown reason...");
				vCtx.OrderDetails[1].AddValidationError(ValidationErrorCode.MeetingMinimumParticipantsLimitNotReached,
					"Kurs002".Globalize(state.VendorId, GlobalId.CourseType),
					"Id1".Globalize(state.VendorId, GlobalId.PersonType), "SomeField",
					"Validation failed due to some unknown reason...");
				vCtx.OrderDetails[2].AddValidationError(ValidationErrorCode.MeetingMinimumParticipantsLimitNotReached,
					"GUT2015".Globalize(state.VendorId, GlobalId.CourseType), "SomeField",
					"Validation failed due to some unknown reason...");
			}
			else if (request.ValidationStatus == ValidationStatus.PartiallyInvalid)
			{
				vCtx.OrderDetails[0].AddValidationError(ValidationErrorCode.MeetingMinimumParticipantsLimitNotReached,
					"Kurs001".Globalize(state.VendorId, GlobalId.CourseType),
					"Id1".Globalize(state.VendorId, GlobalId.PersonType), "SomeField",
					"Validation failed due to some unknown reason...");
				vCtx.OrderDetails[1].ValidationStatus = ValidationStatus.Valid;
				vCtx.OrderDetails[2].ValidationStatus = ValidationStatus.Valid;
			}
			else
			{
				vCtx.OrderDetails[0].ValidationStatus = ValidationStatus.Valid;
				vCtx.OrderDetails[1].ValidationStatus = ValidationStatus.Valid;
				vCtx.OrderDetails[2].ValidationStatus = ValidationStatus.Valid;
			}

			// Same pattern for the booking state: Failed adds errors everywhere, PartiallyFailed
			// fails only the first detail, and every other status completes all three.
			vCtx.BookingStatus = request.BookingStatus;
			if (request.BookingStatus == BookingStatus.Failed)
			{
				vCtx.OrderDetails[0].AddBookingError("SomeBookingError", "SomeField",
					"Booking failed due to some unknown reason...");
				vCtx.OrderDetails[1].AddBookingError("SomeBookingError", "SomeField",
					"Booking failed due to some unknown reason...");
				vCtx.OrderDetails[2].AddBookingError("SomeBookingError", "SomeField",
					"Booking failed due to some unknown reason...");
			}
			else if (request.BookingStatus == BookingStatus.PartiallyFailed)
			{
				vCtx.OrderDetails[0].AddBookingError("SomeBookingError", "SomeField",
					"Booking failed due to some unknown reason...");
				vCtx.OrderDetails[1].BookingStatus = BookingStatus.Completed;
				vCtx.OrderDetails[2].BookingStatus = BookingStatus.Completed;
			}
			else
			{
				vCtx.OrderDetails[0].BookingStatus = BookingStatus.Completed;
				vCtx.OrderDetails[1].BookingStatus = BookingStatus.Completed;
				vCtx.OrderDetails[2].BookingStatus = BookingStatus.Completed;
			}

			vCtx.MandateCreated = "CYVIVAN-123456:001";
			vCtx.MandateRequested = "CYVIVAN-123456:001";

			// Only the first detail's attendants get optional items, 1 × 9 + 3 × 9 = 36 on top of
			// the course fee. Every attendant in all three details shares one invoice number.
			foreach (var att in vCtx.OrderDetails[0].Attendants)
			{
				att.InvoiceNumber = "R123456-487";
				att.OptionalItems = new List<CourseOptionalItem>
					{
						new CourseOptionalItem
						{
							Quantity = 1,
							RegularFee = cOptionalItemQuantity,
							Title = "Einzelzimmerzuschlag",
						},
						new CourseOptionalItem
						{
							Quantity = 3,
							RegularFee = cOptionalItemQuantity,
							Title = "Übernachtung pro Tag",
						},
				};
			}

			foreach (var att in vCtx.OrderDetails[1].Attendants)
			{
				att.InvoiceNumber = "R123456-487";
			}

			foreach (var att in vCtx.OrderDetails[2].Attendants)
			{
				att.InvoiceNumber = "R123456-487";
			}

			// One 50-credit coupon per coupon attendant, matching cRegularFeeCoupon, with full
			// remaining credit and expiry two years ahead.
			vCtx.OrderDetails[2].Attendants[0].Coupons = new List<Coupon>
			{
				new Coupon
				{
					TotalCredit = 50m,
					RemainingCredit = 50m,
					ExpirationDate = DateTime.Now.AddYears(2),
					Number = "0012",
					VerificationCode = "abc",
					Note = "Testnotiz"
				}
			};

			vCtx.OrderDetails[2].Attendants[1].Coupons = new List<Coupon>
			{
				new Coupon
				{
					TotalCredit = 50m,
					RemainingCredit = 50m,
					ExpirationDate = DateTime.Now.AddYears(2),
					Number = "0012",
					VerificationCode = "abc",
					Note = "Testnotiz"
				}
			};

			// Entries cover All, Admin and User recipients, so templates that filter protocol
			// lines by recipient have something to show in each case.
			vCtx.AddProtocol("Achtung", "Hier könnte eine Änderung stehen", "info.booking.Achtung", ProtocolRecipient.All);
			vCtx.AddProtocol("Schritt1", "Dies und das wurde gemacht (Info für Admin).", "info.booking.diesUndDas", ProtocolRecipient.Admin);
			vCtx.AddProtocol("Schritt2", "Düs und däß wurde auch gemacht (Info für User).", "info.booking.diesUndDasAuch", ProtocolRecipient.User);
			vCtx.AddProtocol("Schritt3", "Dies und das wurde auch noch gemacht (Info für Admin und User).", "info.booking.diesUndDasAuchNoch", ProtocolRecipient.All);

			// Only the booking wrapper gets a MailTo; Settings stay unset here.
			return new BookingConfirmationMailContext { MailTo = "martin@mustermann.example", Order = vCtx, Institution = inst };
		}

		/// <summary>
		/// Only the id-derived fields change with courseId. Both fee lines have no reduction, so
		/// RegularFee is 10 + 15 - 0 = 25.
		/// </summary>
		private static CourseDetails CreateDummyCourse(cyvivanConnectState state, string courseId)
		{
			const int cRegularFeeMaterial = 10;
			const int cRegularFeeFees = 15;

			const int cReduction = 0;
			const int cRegularFeeTotal = cRegularFeeMaterial + cRegularFeeFees - cReduction;

			return new CourseDetails
			{
				CourseId = courseId,
				GlobalId = courseId.GlobalizeCourseId(state.VendorId),
				CourseNumber = "KNR-" + courseId,
				Title = "TestKurs - " + courseId,
				SubTitle = "Kurs zum Testen des Mail-Templates",
				StartDate = new DateTime(2014, 12, 12, 20, 0, 0),
				EndDate = new DateTime(2014, 12, 19),
				DateCount = 3,
				Lecturers = new List<CourseLecturer>
				{
					new CourseLecturer
					{
						CourseId = courseId,
						FirstName = "Bernd",
						LastName = "Musterdozent",
						Title = "Dr. med."
					}
				},
				Venues = new List<CourseVenue>
				{
					new CourseVenue
					{
						CourseId = courseId,
						Name = "Haupgebäude",
						Room = "Kleine Aula",
						RoomNumber = "121"
					}
				},
				Fees = new List<CourseFee>
				{
					new CourseFee
					{
						Description = "Kursgebühr",
						RegularFee = cRegularFeeFees,
						Reduction = 0m,
						TotalFee = cRegularFeeFees
					},
					new CourseFee
					{
						Description = "Materialkosten",
						RegularFee = cRegularFeeMaterial,
						Reduction = 0m,
						TotalFee = cRegularFeeMaterial
					}
				},
				RegularFee = cRegularFeeTotal
			};
		}

		/// <summary>
		/// Uses the account's only bank account; its holder is the second person (pid2) of the
		/// sample account.
		/// </summary>
		private static RequestMandateDataContext createDummyMandateContext(Institution inst, cyvivanConnectState state)
		{
			var userAccount = createDummyUseraccount(state);

			return new RequestMandateDataContext
			{
				MailTo = userAccount.GetUserMail(),
				Institution = inst,
				UserPerson = userAccount.GetUserAccountPerson<Person>(),
				AccountHolder = userAccount.GetBankAccountHolder(userAccount.BankAccounts[0]),
				Bank = userAccount.BankAccounts[0]
			};
		}

		/// <summary>
		/// Four past dates relative to now: two cancelled, one with a time difference and one
		/// additional. The BillingResult figures are fixed, 50 × 11.67 = 583.50, and are not
		/// computed from the dates.
		/// </summary>
		private static BillingRequestMailContext createDummyLecturerBillingMailContext(Institution inst, cyvivanConnectState state)
		{
			var lecturerAccount = createDummyLecturerAccount(state);

			var bd = new List<BillableCourseDate>();
			bd.Add(new BillableCourseDate
			{
				StartDate = DateTime.Now.AddDays(-7).AddHours(-2),
				EndDate = DateTime.Now.AddDays(-7),
				BreakTime = 15,
				LessonUnits = 3.67,
				ExecutionState = ExecutionState.Cancelled,
				CourseId = "TH00001"
			});
			bd.Add(new BillableCourseDate
			{
				StartDate = DateTime.Now.AddDays(-5).AddHours(-2),
				EndDate = DateTime.Now.AddDays(-5),
				BreakTime = 15,
				LessonUnits = 3.67,
				ExecutionState = ExecutionState.Cancelled,
				CourseId = "TH00001"
			});
			bd.Add(new BillableCourseDate
			{
				StartDate = DateTime.Now.AddDays(-3).AddHours(-2),
				EndDate = DateTime.Now.AddDays(-3),
				BreakTime = 0,
				LessonUnits = 4.33,
				ExecutionState = ExecutionState.TimeDifference,
				CourseId = "TH00001"
			});
			bd.Add(new BillableCourseDate
			{
				StartDate = DateTime.Now.AddDays(-1).AddHours(-2),
				EndDate = DateTime.Now.AddDays(-1),
				BreakTime = 15,
				LessonUnits = 3.0,
				ExecutionState = ExecutionState.Additional,
				CourseId = "TH00001"
			});

			var billable = new BillableCourse
			{
				BillableDates = bd,
				Course = CreateDummyCourse(state, "TH00001"),
				CourseId = state.GlobalizeCourseId("TH00001"),
				LecturerId = lecturerAccount.Id,
				LecturerAssignmentId = 12345,
				CourseBillingMode = CourseBillingMode.LecturerBillingRequired,
			};

			return new BillingRequestMailContext
			{
				MailTo = lecturerAccount.GetUserAccountPerson<Lecturer>().GetFirstEmail(),
				Institution = inst,
				Lecturer = lecturerAccount.GetUserAccountPerson<Lecturer>(),
				LecturerBank = lecturerAccount.BankAccounts.FirstOrDefault(),

				BillingResult = new BillingResult
				{
					FeePerUnitCount = 50,
					TotalUnitCount = 11.67,
					FeeTotal = 583.50,
				},

				CourseId = billable.CourseId,
				CourseNumber = "TH00001",
				BillableDates = bd,
				BillingFrom = "11.11.21",
				BillingTo = "12.12.21",
				SubmittedAt = DateTime.Now,
				ConfirmationNote = "Confirmation Note",
				ConfirmationToken = Guid.NewGuid().ToString(),
				BillableCourse = billable,
				BillingExecuted = true,
				ConfirmationState = "angenommen",
				InternalNote = "Interne Notiz",
				LecturerAssignmentFees = new LecturerAssignmentFees
				{
					Expenses = 15,
					ExpensesReason = "Spesen Grund",
					LessonUnitCount = 30,
					LessonUnitFee = 15,
					TotalFees = 534,
					TotalPaidFees = 300,
					TravelDistance = 15,
					TravelFee = 0.30,
					TravelUnitCount = 4
				}
			};
		}

		/// <summary>
		/// Unlike the inline account in the booking sample, this bank account carries mandate
		/// fields, with the expiry computed from today, and the billing recipient is the first
		/// person instead of the holder.
		/// </summary>
		private static UserAccount createDummyUseraccount(cyvivanConnectState state)
		{
			var pid = state.GlobalizePersonId("Id1");
			var pid2 = state.GlobalizePersonId("Id2");

			return new UserAccount
			{
				Id = pid,
				UserName = "MusterUser@Examp",
				PersonList = new List<Person>
				{
					new Person
					{
						Id = pid,
						FirstName = "Martin",
						LastName = "Müßtermänn-Teilnehmer",
						Gender = "M",
						Salutation = "Sehr geehrter Herr Müßtermänn-Teilnehmer",
						Street = "Musterstr.",
						StreetNumber = "45a",
						PostalCode = "49716",
						City = "Meppen",
						Country = "Deutschland",
						ContactInformation = new List<ContactEntry>
						{
							new ContactEntry
							{
								Value = "martin.mustermann@example.com",
								Type = ContactEntryType.email,
							},
							new ContactEntry
							{
								Value = "01234 56789",
								Type = ContactEntryType.phone,
							}
						}
					},
					new Person()
					{
						Id = pid2,
						FirstName = "Martina",
						LastName = "Mustermann-KtoInhaber",
						Title = "Prof. Dr. rer. nat.",
						Gender = "W",
						Salutation = "Sehr geehrte Frau Mustermann-KtoInhaber",
						Street = "Musterstr.",
						StreetNumber = "45b",
						PostalCode = "49716",
						City = "Meppen",
						Country = "Deutschland",
						ContactInformation = new List<ContactEntry>
						{
							new ContactEntry
							{
								Value = "martina.mustermann@example.com",
								Type = ContactEntryType.email,
							},
							new ContactEntry
							{
								Value = "01234 5678-70",
								Type = ContactEntryType.phone,
							}
						}
					}
				},
				BankAccounts = new List<BankAccount>
				{
					new BankAccount
					{
						Id = "BankId1",
						BankName = "Sparkasse Emsland",
						AccountHolderId = pid2,
						BankCode = "26650001",
						AccountNumber = "20313",
						Bic = "NOLADE21EMS",
						Iban = "DE95266500010000020313",
						MandateDtOfSgntr = DateTime.Now,
						MandateExpirationAt = DateTime.Today.ComputeSepaMandateExpiry(),
						MandateId = "CYVIVAN123456",
					}
				},
				BillingRecipients = new List<BillingRecipient>
				{
					new BillingRecipient
					(
						pid,
						"",
						DbChangeAction.none
					)
				},
				LinkedPersons = new List<LinkedPerson>
				{
					new LinkedPerson(pid2, "", DbChangeAction.none)
				}
			};
		}

		/// <summary>
		/// Single-person account whose bank account holder and billing recipient are the lecturer
		/// itself.
		/// </summary>
		private static LecturerAccount createDummyLecturerAccount(cyvivanConnectState state)
		{
			var lid = state.GlobalizeLecturerId("Id1");

			return new LecturerAccount
			{
				Id = lid,
				UserName = "MusterUser@Examp",
				PersonList = new List<Lecturer>
				{
					new Lecturer
					{
						Id = lid,
						FirstName = "Martin",
						LastName = "Müßtermänn-Doz",
						Gender = "M",
						Salutation = "Sehr geehrter Herr Müßtermänn-Doz",
						Street = "Musterstr.",
						StreetNumber = "45a",
						PostalCode = "49716",
						City = "Meppen",
						Country = "Deutschland",
						TaxNumber = "1234 908615",
						ContactInformation = new List<ContactEntry>
						{
							new ContactEntry
							{
								Value = "martin.mustermann@example.com",
								Type = ContactEntryType.email,
							},
							new ContactEntry
							{
								Value = "01234 56789",
								Type = ContactEntryType.phone,
							}
						}
					}
				},
				BankAccounts = new List<BankAccount>
				{
					new BankAccount
					{
						Id = "BankId1",
						BankName = "Sparkasse Emsland",
						AccountHolderId = lid,
						BankCode = "26650001",
						AccountNumber = "20313",
						Bic = "NOLADE21EMS",
						Iban = "DE95266500010000020313",
						MandateDtOfSgntr = DateTime.Now,
						MandateExpirationAt = DateTime.Today.ComputeSepaMandateExpiry(),
						MandateId = "CYVIVAN123456",
					}
				},
				BillingRecipients = new List<BillingRecipient>
				{
					new BillingRecipient
					(
						lid,
						"",
						DbChangeAction.none
					)
				}
			};
		}

		/// <summary>
		/// ChangeActions is a fixed, dot-separated sample string that lets the template render
		/// change entries without a real account change.
		/// </summary>
		private static UserAccountChangedMailContext createDummyUseraccountChangedContext(Institution inst, cyvivanConnectState state)
		{
			var account = createDummyUseraccount(state);

			return new UserAccountChangedMailContext
			{
				MailTo = account.GetUserMail(),
				Institution = inst,
				UserAccount = account,
				ChangeActions =
					"BillingRecipients.inserted.BillingRecipients.updated.BillingRecipients." +
					"BankAccounts.BankAccounts.updated.BankAccounts.deleted." +
					"PersonList.inserted.PersonList.PersonList.deleted."
			};
		}
	}
}
