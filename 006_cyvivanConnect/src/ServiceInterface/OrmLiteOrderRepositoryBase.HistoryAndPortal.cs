using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceModel.Types;
using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;

namespace cyvivan.Connect.ServiceInterface
{
	public abstract partial class OrmLiteOrderRepositoryBase<TRegistration> : IOrderRepository
	{
		/// <summary>
		/// TABLENAME of the ITEM_WEB_CHANGES rows that mark registrations as exported to the portal.
		/// </summary>
		public const string PORTAL_REGISTRATION_TABLENAME = nameof(PortalRegistration);

		#region Loading (ITEM_SUBMODULES, ITEM_ATTS, ITEM_ATT2REG)

		/// <summary>
		/// Puts the details saved as sub-module details (SubModuleId of an ITEM_SUBMODULES row)
		/// back under their main module, as <see cref="SaveOrder" /> found them.
		/// </summary>
		private void loadSubmodules(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> orders)
		{
			foreach (var order in orders.Where(o => o.OrderDetails.NotNullOrEmpty() && o.OrderDetails.Any(od => od.SubModuleId > 0)))
			{
				var mainModules = order.OrderDetails.Where(od => od.SubModuleId <= 0).ToList();
				var mainIds = mainModules.Select(od => od.Id).ToArray();
				var subModules = dbContext.Connection.Select<SubModuleDto>(x => mainIds.Contains(x.MainModuleId));

				foreach (var main in mainModules)
				{
					var mine = subModules.Where(x => x.MainModuleId == main.Id).ToList();
					if (mine.Count == 0)
						continue;

					main.SubModules2 = mine.Select(dto => new OdSubModule<InternalOrderDetail, InternalAttendant>
					{
						Id = dto.Id,
						SubModuleId = dto.Name,
						SubModulePickMin = dto.PickMin,
						SubModulePickMax = dto.PickMax,
						OrderDetails = order.OrderDetails.Where(od => od.SubModuleId == dto.Id).ToList()
					}).ToList();

					foreach (var subOd in main.GetSubOrderDetails())
						subOd.MainModule = main;
				}

				order.OrderDetails.RemoveAll(od => od.SubModuleId > 0 && od.MainModule != null);
			}
		}

		/// <summary>
		/// Loads the attendants of all details (sub-module details too) with their registrations.
		/// </summary>
		private void loadAttendants(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> orders)
		{
			var details = orders.GetOrderDetailInfos().Select(x => x.OrderDetail).ToList();
			if (details.Count == 0)
				return;

			var ids = details.Select(od => od.Id).Distinct().ToArray();
			var attendants = dbContext.Connection.LoadSelect<InternalAttendant>(x => ids.Contains(x.OrderDetailsId))
				.ToLookup(x => x.OrderDetailsId);

			foreach (var od in details.Where(od => attendants.Contains(od.Id)))
				od.Attendants = attendants[od.Id].OrderBy(x => x.Id).ToList();

			foreach (var order in orders)
				order.SetUserAccount();
		}

		#endregion

		/// <summary>
		/// The user's booked courses (online and offline orders of <see cref="GetOrderHistory" />)
		/// with their course details, filtered by the request's registration date, course start and
		/// end dates and registration levels.
		/// </summary>
		public List<OrderDetail> GetOrderDetailsHistory(IOrmLiteDbContext dbContext, GetUserAccountOrderDetailsHistory request, UserAccount userAccount)
		{
			var userAccountId = request.UserAccountId.IsEmpty() ? userAccount.Id : request.UserAccountId;
			var orders = GetOrderHistory(dbContext, userAccountId, request.RegistrationDateRange?.From, request.RegistrationDateRange?.To, null, false, userAccount);

			var details = orders.SelectMany(o => o.OrderDetails.Safe()).Where(od => od != null).ToList();
			if (!request.RegistrationLevels.IsNullOrEmpty())
				details = details.Where(od => od.Attendants.Safe().Any(a => request.RegistrationLevels.Contains(a.RegistrationLevel))).ToList();

			CourseRepository.LoadCourseDetails<InternalOrderDetail, InternalAttendant>(dbContext, details, false);

			return details
				.Where(od => IsInRange(od.Course?.StartDate, request.CourseStartDateRange) && IsInRange(od.Course?.EndDate, request.CourseEndDateRange))
				.Select(od => od.ToOrderDetail(true))
				.ToList();
		}

		private static bool IsInRange(DateTime? date, DateRange range)
		{
			if (range == null || (!range.From.HasValue && !range.To.HasValue))
				return true;

			return date.HasValue && (!range.From.HasValue || date >= range.From) && (!range.To.HasValue || date <= range.To);
		}

		#region Portal registrations

		/// <summary>
		/// Stores the registrations a vendor exported to this portal in ITEM_PORTAL_REGS; a
		/// registration imported before (same vendor and registration id) is replaced.
		/// </summary>
		public bool ImportPortalRegistrations(IOrmLiteDbContext dbContext, List<PortalRegistration> portalRegistrations)
		{
			if (portalRegistrations.IsNullOrEmpty())
				return false;

			var vendorIds = portalRegistrations.Select(x => x.VendorId).Where(x => x != null).Distinct().ToArray();
			var existing = dbContext.Connection.Select<PortalRegistration>(x => vendorIds.Contains(x.VendorId));

			using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Local))
			{
				foreach (var registration in portalRegistrations)
				{
					var stored = existing.FirstOrDefault(x => x.VendorId == registration.VendorId && x.RegistrationId == registration.RegistrationId);
					registration.Id = stored?.Id ?? 0;
					registration.ImportedAt = DateTime.Now;
					dbContext.Connection.Save(registration);
				}

				transaction.Commit();
			}

			log.Info($"Imported {portalRegistrations.Count} portal registration(s) of vendor(s) {string.Join(", ", vendorIds)}.");
			return true;
		}

		/// <summary>
		/// Records the registrations (ids of the course database) as exported to the portal: one
		/// ITEM_WEB_CHANGES row each (TABLENAME PortalRegistration, this export target), which the
		/// template Portal/AllPortalRegistrations leaves out.
		/// </summary>
		public void MarkPortalRegistrationExports(IOrmLiteDbContext dbContext, List<long> successfulImportedRegIds)
		{
			if (successfulImportedRegIds.IsNullOrEmpty())
				return;

			var p = dbContext.GetParamPrefix();
			var exportTarget = ConfigurationManager.Settings.ExportOptions.ExportTarget;

			using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Local))
			{
				foreach (var regId in successfulImportedRegIds.Distinct())
				{
					var args = new { sid = regId.ToString(), tableName = PORTAL_REGISTRATION_TABLENAME, exportTarget, datum = DateTime.Now };
					dbContext.Connection.ExecuteNonQuery(
						$"delete from ITEM_WEB_CHANGES where SID = {p}sid and TABLENAME = {p}tableName and EXPORTTARGET = {p}exportTarget", args);
					dbContext.Connection.ExecuteNonQuery(
						$"insert into ITEM_WEB_CHANGES (SID, TABLENAME, WEB_ACTION, DATUM, DELETED, EXPORTTARGET, HASHCODE) values ({p}sid, {p}tableName, 0, {p}datum, 0, {p}exportTarget, 0)", args);
				}

				transaction.Commit();
			}
		}

		#endregion
	}
}
