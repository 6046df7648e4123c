/*
 * Loads, enriches, stores and archives orders through OrmLite, leaving the registration-specific
 * parts to derived classes through abstract members. Read paths load rows with their references,
 * keep the highest Id per order, then run one shared enrichment chain: protocol count, submodules,
 * attendants, existing registration data, total fees and account globalization. Order history
 * merges these stored orders with virtual orders built from registrations not already covered
 * online. Saving writes the order, its submodules and its attendants in one local transaction
 * inside a retry helper. Other members write the HTML booking protocol, build pre-filled orders,
 * and store portal orders and registrations. The injected properties and State.VendorId must be
 * set before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using System.Linq.Expressions;
using System.Data;
using System.Text;
using System.Collections.Concurrent;
using System.Diagnostics;
using cyvivan.Connect.ServiceModel;
using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;
using cyvivan.Connect.ServiceModel.Types;
using cyvivan.Connect.ServiceInterface.Localization;
using System.IO;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceInterface
{
	public abstract partial class OrmLiteOrderRepositoryBase<TRegistration> : IOrderRepository
	{
		/// <summary>
		/// A static field in a generic class exists once per closed type, so each TRegistration
		/// gets its own logger instance under the same category type.
		/// </summary>
		protected static ILog log = LogManager.GetLogger(typeof(OrmLiteOrderRepositoryBase<TRegistration>));

		#region Properties

		/// <summary>
		/// The settable dependencies below are used directly by the methods, so they must be
		/// assigned before those methods are called.
		/// </summary>
		public IPathProvider PathProvider { get; set; }

		public IMailCreator MailCreator { get; set; }

		public IConfigurationManager ConfigurationManager { get; set; }

		/// <summary>
		/// Supplies VendorId and the globalizing helpers that turn local course and person ids into
		/// GlobalIds.
		/// </summary>
		public cyvivanConnectState State { get; set; }

		public ICourseRepository CourseRepository { get; set; }

		public ITenantMappingRepository TenantMappingRepository { get; set; }

		#endregion

		#region Basic requests

		/// <summary>
		/// When several rows match, sorting by Id descending picks the newest row. Enrichment runs
		/// only if that order has details, so an order without details comes back without fees or
		/// globalized account data.
		/// </summary>
		public InternalOrder GetOrder(IOrmLiteDbContext dbContext, Expression<Func<InternalOrder, bool>> filter)
		{
			var order = dbContext.Connection.LoadSelect(filter)
				.OrderByDescending(x => x.Id)
				.FirstOrDefault();

			if (order != null && order.OrderDetails.NotNullOrEmpty())
				onGetOrders(dbContext, new[] { order });

			return order;
		}

		/// <summary>
		/// All matches are enriched in one batch, so the loaders can work on the whole set at once;
		/// the list is newest Id first.
		/// </summary>
		public List<InternalOrder> GetOrders(IOrmLiteDbContext dbContext, Expression<Func<InternalOrder, bool>> filter)
		{
			var orders = dbContext.Connection.LoadSelect(filter)
				.OrderByDescending(x => x.Id)
				.ToList();

			onGetOrders(dbContext, orders);

			return orders;
		}

		/// <summary>
		/// An empty or null set is a no-op. ComputeTotalFees runs only after submodules, attendants
		/// and registration data are loaded, and globalizing the account with State.VendorId comes
		/// last.
		/// </summary>
		void onGetOrders(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> orders)
		{
			if (!orders.IsNullOrEmpty())
			{
				foreach (var order in orders)
					order.SetProtocolCount();

				loadSubmodules(dbContext, orders);
				loadAttendants(dbContext, orders);
				loadExistingRegistrationData(dbContext, orders);
				// compute total fee
				orders.ComputeTotalFees();
				foreach (var order in orders)
					order.UserAccount.GlobalizeUserAccount(State.VendorId);
			}
		}

		/// <summary>
		/// Derived classes attach data about registrations that already exist; used both by the
		/// enrichment chain and by GetVirtualOrder.
		/// </summary>
		protected abstract void loadExistingRegistrationData(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> orders);

		protected abstract void LoadCurrentFees(IOrmLiteDbContext dbContext, IEnumerable<AttendantInfo> attInfos, Dictionary<string, AttendeeSummary> attSummaries);

		public abstract GetRegistrationStatusResponse GetRegistrationStatus(IOrmLiteDbContext dbContext, IEnumerable<GlobalId> courseIds, IEnumerable<GlobalId> personIds);

		public abstract bool CanAccessRegistration(IOrmLiteDbContext dbContext, GlobalId userAccountId, int registrationId);

		public List<OrderStats> GetOrderStats(IOrmLiteDbContext dbContext, DateTime? fromDate, DateTime? toDate)
		{
			if (!toDate.HasValue) toDate = DateTime.Now;
			if (!fromDate.HasValue) fromDate = DateTime.Today.AddDays(-7);

			return dbContext.Connection.SqlList<OrderStats>(@"select Guest, OneWay, BookingStatus, count(*) as Count
                    from item_orders
                    where item_orders.ws_instanceid = {0}WsInstanceId and item_orders.OrderDate>= {0}FromDate and item_orders.OrderDate <={0}ToDate
                    group by Guest, OneWay, BookingStatus".Fmt(
			dbContext.DbType.IsIn(DbTypeEnum.MySql, DbTypeEnum.MariaDb) ? ":" : "@"), new
			{
				FromDate = fromDate,
				ToDate = toDate,
				WsInstanceId = ConfigurationManager.Settings.ExportOptions.ExportTarget
			});
		}

		#endregion

		#region Cancellation Terms

		public abstract void LoadCancellationTerms(IOrmLiteDbContext dbContext, List<InternalOrder> orders);

		#endregion

		#region Indirect requests

		public List<InternalOrder> GetOrderHistory(IOrmLiteDbContext dbContext, GlobalId userAccountId, DateTime? from, DateTime? to, int? limit, bool suppressOfflineOrders, UserAccount userAccount)
		{
			// The expressions below read their values from this anonymous object rather than from
			// the parameters.
			var request = new
			{
				userAccountId = userAccountId,
				from = from,
				to = to
			};

			var orderCriteria = dbContext.Connection.From<InternalOrder>()
				.Where(x => x.UserAccountId == request.userAccountId);

			if (request.from.HasValue)
				orderCriteria.And(x => x.OrderDate >= request.from);

			if (request.to.HasValue)
				orderCriteria.And(x => x.OrderDate <= request.to);

			// When logins are excluded from search, guest orders are filtered out of the history.
			if ((ConfigurationManager.Settings.SearchOptions != null) && ConfigurationManager.Settings.SearchOptions.ExcludeLoginsFromSearch)
				orderCriteria.And(x => x.Guest == false);

			// Oracle skips the SQL limit; the Take further down still caps the merged result.
			if (!dbContext.IsOracle() && limit.HasValue && limit.Value > 0)
				orderCriteria.Limit(limit.Value);

			// The configured constraint is evaluated against the "Variables" set and appended as
			// raw SQL, so it must be valid for the target database.
			var unsafeCriteria = ConfigurationManager.SqlTemplates.GetQuery("UserAccount", "OrderHistoryOnlineConstraint");
			if (!string.IsNullOrWhiteSpace(unsafeCriteria.Statement))
			{
				var stmt = SqlTemplateExtensions.Eval(ConfigurationManager.SqlTemplates.GetVariables("Variables"), unsafeCriteria.Statement);
				orderCriteria.UnsafeAnd(stmt);
			}

			var ordersOnline = dbContext.Connection.LoadSelect(orderCriteria);
			// Rows sharing an OrderId are revisions of one order; only the one with the highest Id
			// is kept.
			ordersOnline = ordersOnline
				.GroupBy(x => x.OrderId)
				.Select(x => x.OrderByDescending(y => y.Id).First())
				.ToList();

			onGetOrders(dbContext, ordersOnline);

			// Registration ids already present in online orders are passed as excludeIds, so the
			// virtual orders do not repeat them.
			var usedRegistrationIds = ordersOnline
				.GetInternalRegistrationInfos()
				.Select(x => x.InternalRegistrationId)
				.ToHashSet();

			// With suppressOfflineOrders set, only stored online orders are returned.
			var ordersVirtual =
				!suppressOfflineOrders
				? GetVirtualOrders(dbContext, request.userAccountId, usedRegistrationIds, request.from, request.to, limit)
				: Enumerable.Empty<InternalOrder>();

			// The merge is sorted by OrderDate, newest first. A null limit caps the list at 1000
			// entries.
			var orders = ordersOnline
				.Union(ordersVirtual)
				.OrderByDescending(x => x.OrderDate)
				.Take(limit.GetValueOrDefault(1000))
				.ToList();

			// Make sure the orders have basic account information
			foreach (var o in orders.Where(o => o.UserAccount == null))
				o.UserAccount = userAccount;

			return orders;
		}

		protected abstract List<InternalOrder> GetVirtualOrders(IOrmLiteDbContext dbContext, GlobalId userAccountId, HashSet<string> excludeIds, DateTime? from, DateTime? to, int? limit);

		#endregion

		/// <summary>
		/// Builds one completed, valid course detail from flat summaries. Attendants are grouped by
		/// PersonId and RegistrationLevel over every summary passed in, including those of other
		/// courses. For example, two summaries for the same person and level with InternalId 5 and
		/// 7 become one attendant with InternalId "5|7", Quantity 2 and the first summary's invoice
		/// number. OrderId and HasInvoiceData come from the first summary whose CourseId equals
		/// courseId.
		/// </summary>
		protected InternalOrderDetail CreateVirtualOrderDetails(string courseId, params AttendeeSummary[] atts)
		{
			return new InternalOrderDetail
			{
				CourseId = State.GlobalizeCourseId(courseId),
				OrderId = atts.Where(att => att.CourseId == courseId).Select(att => att.InternalOrderDetailsId).FirstOrDefault(),

				Attendants =
					atts.GroupBy(att => new { att.PersonId, att.RegistrationLevel })
						.Select(group =>
							new InternalAttendant
							{
								InternalId = StringHelper.ConcatStrings(group.Select(att => att.InternalId.ToString()), "|"),
								PersonId = State.GlobalizePersonId(group.Key.PersonId),
								RegistrationLevel = group.Key.RegistrationLevel,
								Quantity = group.Count(),
								InvoiceNumber = group.First().InvoiceNumber
							}
						)
						.ToList(),

				Type = OrderDetailType.Course,
				ValidationStatus = ValidationStatus.Valid,
				BookingStatus = BookingStatus.Completed,
				RegistrationMode = RegistrationMode.ParticipantMode,
				ReservationMode = ReservationMode.None,

				HasInvoiceData = atts.Where(att => att.CourseId == courseId).Select(att => att.HasInvoiceData).FirstOrDefault()
			};
		}

		#region Protocol

		/// <summary>
		/// Renders booking_protocol.tmpl for the order's culture, writes it as UTF-8 HTML into the
		/// archive directory and then calls the OnSaveProtocol hook. Any exception is logged as a
		/// warning and swallowed, so the caller never sees a protocol failure.
		/// </summary>
		public void SaveProtocol(IOrmLiteDbContext dbContext, InternalOrder order)
		{
			try
			{
				log.Debug("Save order protocol");
				var dataContext = order.CreateBookingNotificationDataContext(ConfigurationManager.Settings.NotificationOptions);
				var msg = MailCreator.CreateEmailMessages(dbContext, order.Culture, "booking_protocol.tmpl", dataContext, true);

				// Only the file name part of the rendered message's Filename is kept; the
				// directory comes from PathProvider.
				var filename = Path.GetFileName(msg.Filename);
				var content = msg.Body;

				log.DebugFormat("Compute filename: '{0}'", filename);
				// The path depends on the configured archive strategy, the order's booking status
				// and the tenant's order archive directory.
				var filepath = this.PathProvider.GetPath(filename
					, ConfigurationManager.Settings.BookingOptions.OrderArchivePathStrategy
					, order.BookingStatus.ToString()
					, TenantMappingPathHelper.GetOrderArchiveDirectory(TenantMappingRepository, dbContext, ConfigurationManager)
				);
				// The extension is forced to .html whatever the template named it.
				filepath = Path.ChangeExtension(filepath, "html");

				log.DebugFormat("Save order protocol to '{0}'", filepath);
				File.WriteAllText(filepath, content, Encoding.UTF8);

				OnSaveProtocol(dbContext, order, filepath, "Protokoll Internetanmeldung Tan={0}".Fmt(order.Tan));
			}
			catch (Exception ex)
			{
				log.Warn("Could not save order protocol to disk.", ex);
			}
		}

		#endregion

		#region ITEM_ORDER

		/// <summary>
		/// Persists the order, its submodules and its attendants in one local transaction, retried
		/// through FuncHelper with 2000 for one-way orders and 250 otherwise. Submodule details are
		/// first flattened into OrderDetails so they are saved as rows. Afterwards they are removed
		/// again, leaving only top-level details on the order.
		/// </summary>
		public void SaveOrder(IOrmLiteDbContext dbContext, InternalOrder order)
		{
			List<KeyValuePair<InternalOrderDetail, List<InternalAttendant>>> attendantsList = null;
			FlattenSubModules(order);

			if (order != null && order.OrderDetails.NotNullOrEmpty())
			{
				// Attendants are set aside per detail because they need the detail's Id, which
				// exists only after the order is saved.
				attendantsList = order.OrderDetails
					.Where(od => od.Attendants.NotNullOrEmpty()).Select(od => new KeyValuePair<InternalOrderDetail, List<InternalAttendant>>(od, od.Attendants))
					.ToList();

				// Clearing them keeps the reference save in step 1 from writing attendants too
				// early.
				order.OrderDetails.ForEach(x => x.Attendants = null);
			}

			Func<bool> action = () =>
			{
				using (var ts = dbContext.BeginTransaction(DbTransactionScope.Local))
				{
					// 1. Write order
					dbContext.Connection.Save(order, true);

					// 2. Write submodules
					if (!order.OrderDetails.IsNullOrEmpty())
					{
						foreach (var mod in order.OrderDetails.Where(x => !x.SubModules2.IsNullOrEmpty()))
						{
							foreach (var sod in mod.SubModules2)
							{
								SubModuleDto dto = null;
								// A positive Id means the submodule row exists and is updated;
								// otherwise a new row is inserted.
								if (sod.Id > 0)
									dto = dbContext.Connection.SingleById<SubModuleDto>(sod.Id);

								if (dto == null)
									dto = new SubModuleDto();

								dto.MainModuleId = mod.Id;
								dto.Name = sod.SubModuleId;
								dto.PickMax = sod.SubModulePickMax;
								dto.PickMin = sod.SubModulePickMin;

								dbContext.Connection.Save(dto);
								// The generated Id goes back to the in-memory submodule so a retry
								// or later save updates the same row.
								sod.Id = dto.Id;

								foreach (var msod in sod.OrderDetails.Safe())
								{
									// Only details whose link differs are saved again.
									if (msod.SubModuleId != dto.Id)
									{
										msod.SubModuleId = dto.Id;
										dbContext.Connection.Save(msod);
									}
								}
							}
						}
					}

					// 3. Save attendants
					if (attendantsList.NotNullOrEmpty())
					{
						foreach (var pair in attendantsList.Where(x => x.Value.NotNullOrEmpty()))
						{
							var orderDetail = pair.Key;
							foreach (var attendant in pair.Value)
							{
								attendant.OrderDetailsId = orderDetail.Id;

								// A temporary person id cannot be stored, so for the write it
								// moves to ExternalId and PersonId is set to GlobalId.Empty. After
								// the save the values are swapped back, so the in-memory attendant
								// keeps its temporary id and an empty ExternalId.
								var isTmp = attendant.PersonId.IsTmpId();
								if (isTmp)
								{
									OrmLiteOrderRepositoryBase<TRegistration>.log.Warn($"Cannot save ITEM_ATTS with temporary id: {attendant.PersonId}. Moving content to field ExternalId.");
									attendant.ExternalId = attendant.PersonId;
									attendant.PersonId = GlobalId.Empty;
								}

								dbContext.Connection.Save(attendant, true);

								if (isTmp)
								{
									attendant.PersonId = attendant.ExternalId;
									attendant.ExternalId = GlobalId.Empty;
								}
							}

							// The detached attendants are put back on their detail once they are
							// saved.
							orderDetail.Attendants = pair.Value;
						}
					}

					ts.Commit();

					return true;
				}
			};

			FuncHelper.TryAndCatchWhile(action, 2, "Could not save order.", order.OneWay ? 2000 : 250);

			// Undoes the flattening, so details that belong to a main module disappear from the
			// top-level list.
			order.OrderDetails.RemoveAll(x => x.MainModule != null);

		}

		/// <summary>
		/// Extension point called after the protocol file is written; the base does nothing.
		/// </summary>
		protected virtual void OnSaveProtocol(IOrmLiteDbContext dbContext, InternalOrder order, string path, string message)
		{
		}

		protected abstract InternalOrder CreateVirtualOrder(IOrmLiteDbContext dbContext, long internalRegistrationId);

		protected abstract InternalOrder CreateVirtualOrder(InternalOrderDetail od, AttendeeSummary att);

		/// <summary>
		/// Id 0 is rejected. Unlike the enrichment chain, this path loads neither submodules nor
		/// attendants and does not set the protocol count; it only adds registration data, fees and
		/// the globalized account.
		/// </summary>
		public InternalOrder GetVirtualOrder(IOrmLiteDbContext dbContext, long internalRegistrationId)
		{
			if (internalRegistrationId == 0)
				throw new ArgumentException("internalRegistrationId");

			var order = CreateVirtualOrder(dbContext, internalRegistrationId);

			// Load info about existing registration
			loadExistingRegistrationData(dbContext, new[] { order });
			new[] { order }.ComputeTotalFees();

			order.UserAccount.GlobalizeUserAccount(State.VendorId);

			return order;
		}

		/// <summary>
		/// Replaces OrderDetails with the flat sequence from GetOrderDetailInfos; a null order or
		/// empty details are left unchanged.
		/// </summary>
		private static void FlattenSubModules(InternalOrder order)
		{
			if (order != null && !order.OrderDetails.IsNullOrEmpty())
			{
				order.OrderDetails = order.GetOrderDetailInfos()
					.Select(x => x.OrderDetail)
					.ToList();
			}
		}

		#endregion

		#region Predefined Orders

		protected abstract TRegistration LoadRegistrationByAccessCode(IOrmLiteDbContext dbContext, string accessCode);

		protected abstract InternalOrder MapToVirtualOrder(IOrmLiteDbContext dbContext, TRegistration registration);

		/// <summary>
		/// Builds an unsaved order in one of three modes; missing required inputs throw
		/// cyvivanConnectArgumentMissingException and unknown modes throw NotSupportedException.
		/// </summary>
		public virtual InternalOrder CreatePreFilledOrder(IOrmLiteDbContext dbContext, CreatePreFilledOrder request)
		{
			if (request == null)
				throw new cyvivanConnectArgumentMissingException("request");

			switch (request.Mode)
			{
				case PreFilledOrderMode.InternalRegistration:
					if (String.IsNullOrWhiteSpace(request.AccessCode))
						throw new cyvivanConnectArgumentMissingException("AccessCode");

					var registration = LoadRegistrationByAccessCode(dbContext, request.AccessCode);
					// An unknown access code throws NotFoundException with the localized message.
					if (registration == null)
						throw new NotFoundException(Booking.AccessCodeNotFound.Fmt(request.AccessCode));

					var order = MapToVirtualOrder(dbContext, registration);

					// This order can be modified by the user so we have to
					// reset all fields that are source for the order lookup.
					// The attendant modification of all order details assures that
					// the order is treated of online type and not of offline type.
					order.OrderDate = null;
					order.Tan = null;
					order.OrderId = null;
					order.UserAccountId = request.PersonId;
					// Every attendant is rebound to the requesting person as a single
					// Institution-level participant with no reservation.
					foreach (var info in order.GetAttendantInfos())
					{
						info.OrderDetail.RegistrationMode = RegistrationMode.ParticipantMode;
						info.OrderDetail.ReservationMode = ReservationMode.None;
						info.Attendant.PersonId = request.PersonId;
						info.Attendant.Quantity = 1;
						info.Attendant.RegistrationLevel = RegistrationLevel.Institution;
					}

					return order;

				// Waiting-list orders reuse the conditional lookup with the fixed query name
				// CheckRegistrationToPredecessor and the course's local id.
				case PreFilledOrderMode.WaitingList:
					if (request.PersonId.IsEmpty())
						throw new cyvivanConnectArgumentMissingException("PersonId");

					if (request.CourseId.IsEmpty())
						throw new cyvivanConnectArgumentMissingException("CourseId");

					var conditionalCourseLookup = new ConditionalCourseLookup
					{
						Name = "CheckRegistrationToPredecessor",
						Parameters = new List<CourseQueryParam>
						{
							new CourseQueryParam
							{
								Name = "courseId",
								Value = request.CourseId.LocalId,
								OperatorHint = "equals"
							}
						}
					};

					return CreateVirtualOrderFromConditionCourseLookup(dbContext, conditionalCourseLookup, request.PersonId);

				case PreFilledOrderMode.ConditionalCourseLookup:
					if (request.ConditionalCourseLookupOptions == null)
						throw new cyvivanConnectArgumentMissingException("ConditionalCourseLookupOptions");

					if (request.PersonId.IsEmpty())
						throw new cyvivanConnectArgumentMissingException("PersonId");

					return CreateVirtualOrderFromConditionCourseLookup(dbContext, request.ConditionalCourseLookupOptions, request.PersonId);

				default:
					throw new NotSupportedException($"Mode '{request.Mode}' not yet supported.");
			}
		}

		/// <summary>
		/// The personId parameter is overwritten if present (matched case-insensitively) or added
		/// otherwise; this changes the caller's courseLookup object. Each course returned becomes a
		/// read-only, completed detail with one Contact-level attendant for the person and
		/// Passthrough validation. The order is paid by bank transfer and billed to the person. A
		/// null query result gives an order with no details.
		/// </summary>
		protected InternalOrder CreateVirtualOrderFromConditionCourseLookup(IOrmLiteDbContext dbContext, ConditionalCourseLookup courseLookup, GlobalId personId)
		{
			// Checks that the id is a person GlobalId for State.VendorId, and the checked value is
			// used from here on.
			personId = personId.AssertGlobalId(State.VendorId, GlobalId.PersonType);
			if (courseLookup.Parameters.TryGetFirstOrDefault(x => x.Name.Equals("personId", StringComparison.CurrentCultureIgnoreCase), out var p))
			{
				p.Value = personId.LocalId;
			}
			else
			{
				courseLookup.Parameters.Add(new CourseQueryParam
				{
					Name = "personId",
					OperatorHint = "equals",
					Value = personId.LocalId
				});
			}
			var result = CourseRepository.ExecConditionalQuery(dbContext, courseLookup);
			return new InternalOrder
			{
				UserAccountId = personId,
				OrderDetails = result.Safe().Select(c => new InternalOrderDetail
				{
					CourseId = c.GlobalId,
					Attendants = new List<InternalAttendant>()
					{
						new InternalAttendant() {
							InternalId = null,
							PersonId = personId,
							RegistrationLevel = RegistrationLevel.Contact,
							Quantity = 1,
							InvoiceNumber = null
						}
					},
					Type = c.ArticleType.WithDefault(OrderDetailType.Course),
					ValidationOptions = ValidationOptions.Passthrough,
					ValidationStatus = ValidationStatus.Valid,
					BookingStatus = BookingStatus.Completed,
					ReservationMode = ReservationMode.None,
					RegistrationMode = c.BookingMode.WithDefault(RegistrationMode.ParticipantMode),					
					Readonly = true
				})
				.ToList(),
				PaymentDetails = new cyvivan.Connect.ServiceModel.PaymentDetails()
				{
					PaymentMethod = cyvivan.Connect.ServiceModel.PaymentMethod.banktransfer
				},
				BillToAddressId = personId				
			};
		}

		#endregion

		#region Portal order history

		/// <summary>
		/// Inserts one portal row per order, outside any transaction, holding the order serialized
		/// as JSON. VendorId comes from the first detail's course id and is null when the order has
		/// no details.
		/// </summary>
		public void SavePortalOrders(IOrmLiteDbContext dbContext, List<InternalOrder> internalOrders, string parentOrderId, bool isGuest = false)
		{
			foreach (var o in internalOrders)
			{
				var iPortalOrder = new InternalPortalOrder
				{
					OrderId = o.OrderId,
					ParentOrderId = parentOrderId,
					UserAccountId = o.UserAccountId.LocalId,
					VendorId = o.OrderDetails.FirstOrDefault()?.CourseId.VendorId,
					Guest = isGuest,
					DataContext = o.ToOrder(true).ToJson()
				};
				dbContext.Connection.Insert(iPortalOrder);
			};
		}

		/// <summary>
		/// Returns null rather than an empty dictionary when the user has no portal orders;
		/// otherwise OrderIds are listed per VendorId.
		/// </summary>
		public Dictionary<string, List<string>> GetPortalOrderHistory(IOrmLiteDbContext dbContext, GlobalId userId)
		{
			var iPOrders = dbContext.Connection.Select<InternalPortalOrder>(ipo => ipo.UserAccountId == userId.LocalId);

			if (iPOrders.IsNullOrEmpty())
				return null;

			var grouped = new Dictionary<string, List<string>>();
			foreach (var iporder in iPOrders.GroupBy(upo => upo.VendorId))
			{
				grouped.Add(iporder.Key, iporder.Select(v => v.OrderId).ToList());
			}

			return grouped;
		}

		/// <summary>
		/// Rows with an empty or whitespace DataContext are skipped; the rest are deserialized and
		/// sorted by OrderId, highest first.
		/// </summary>
		public List<Order> GetPortalOrders(IOrmLiteDbContext dbContext, Expression<Func<InternalPortalOrder, bool>> filter)
		{
			var orders = new List<Order>();
			dbContext.Connection.LoadSelect<InternalPortalOrder>(filter)
				.Where(o => !string.IsNullOrWhiteSpace(o.DataContext))
				.Select(o => o.DataContext)
				.ToList()
				.ForEach(oJson => orders.Add(oJson.FromJson<Order>()));

			orders = orders.OrderByDescending(o => o.OrderId).ToList();
			return orders;
		}
		#endregion

		/// <summary>
		/// Returns null when the Portal/AllPortalRegistrations template is missing or empty.
		/// </summary>
		public List<PortalRegistration> GetAllPortalRegistrations(IOrmLiteDbContext dbContext)
		{
			var sqlTpl = ConfigurationManager.SqlTemplates.GetQuery("Portal", "AllPortalRegistrations");
			if (sqlTpl != null && !sqlTpl.Statement.IsNullOrEmpty())
			{
				return dbContext.Connection.Select<PortalRegistration>(sqlTpl.Statement);
			}

			return null;
		}

		/// <summary>
		/// An order qualifies when any detail's course has an end date and a local id starting with
		/// "cmx". Once it qualifies, every detail with an end date is exported, one row per
		/// attendant. All rows are saved in one SaveAll call.
		/// </summary>
		public void SaveCmxPortalRegistrations(IOrmLiteDbContext dbContext, List<InternalOrder> internalOrders)
		{
			var regs = new List<PortalRegistration>();

			// Filter for cmx courses with an end date
			foreach (var o in internalOrders.Where(o => o.OrderDetails?.Any(od => od.Course.EndDate != null && od.CourseId.LocalId?.StartsWith("cmx") == true) == true))
			{
				foreach (var od in o.OrderDetails)
				{
					var vendId = od.CourseId.VendorId;

					if (od.Course.EndDate != null)
						foreach (var att in od.Attendants)
						{
							regs.Add(new PortalRegistration
							{
								FirstName = att.Person.FirstName,
								LastName = att.Person.LastName,

								FullCourseFee = od.Course.RegularFee,
								BasicCourseFee = od.Course.RegularFee,
								BilledBasicCourseFee = att.Fees?.TotalFee ?? (od.Course.RegularFee * att.Quantity),

								PostalCode = att.Person.PostalCode,

								CourseId = od.CourseId,
								CourseNumber = od.Course.CourseNumber,
								EndDate = od.Course.EndDate,
								StartDate = od.Course.StartDate,
								CourseTitle = od.Course.Title,

								ImportedAt = DateTime.Now,
								Mail = att.Person.GetFirstEmail(),
								PersonId = att.PersonId,
								RegistrationId = att.PersonId,
								RegistrationLevel = att.RegistrationLevel,
								VendorId = vendId,
								BillingKey = $"{od.Course.EndDate.Value.Year}Q{(od.Course.EndDate.Value.Month - 1) / 3 + 1}",
								OrderDate = DateTime.Now,
								OrderId = o.OrderId,
								Period = od.Course.Period
							});
						}
				}
			}

			dbContext.Connection.SaveAll(regs);
		}

		protected OrmLiteOrderRepositoryBase()
		{
		}

		/// <summary>
		/// One flat registration row used to build virtual order details and current fees.
		/// </summary>
		[DebuggerDisplay("Id = {InternalId}, KNR= {CourseId}, TNR={PersonId}, Level={RegistrationLevel}, {RegularFee}€")]
		public class AttendeeSummary
		{
			/// <summary>
			/// Joined with "|" into the InternalId of the grouped attendant built by
			/// CreateVirtualOrderDetails.
			/// </summary>
			public int InternalId { get; set; }

			public string UserId { get; set; }

			public string OrderId { get; set; }

			public string PersonId { get; set; }

			public string BillingRecipientId { get; set; }

			public string BankAccountId { get; set; }

			public string CourseId { get; set; }

			public RegistrationLevel RegistrationLevel { get; set; }

			public string InvoiceNumber { get; set; }

			public bool HasInvoiceData { get; set; }

			/// <summary>
			/// Becomes the OrderId of the virtual detail built for this summary's course.
			/// </summary>
			public int InternalOrderDetailsId { get; set; }

			public DateTime? RegistrationDate { get; set; }

			public DateTime? CourseStartDate { get; set; }

			public DateTime? CourseEndDate { get; set; }

			public string DiscountId { get; set; }

			public decimal? RegularFee { get; set; }

			public RegistrationMode RegistrationMode { get; set; }

			public ReservationMode ReservationMode { get; set; }

			public string PaymentMethod { get; set; }
		}
	}
}
