/*
 * Stores and reads confirmation rows through the OrmLite connection of the given context, finding
 * them by token or by data context type and id. Billing confirmations keep their BillableCourse as
 * JSON in DataContext. GetBillingConfirmations loads all rows of that type, filters them by state,
 * deserializes each one and sets DataContextObject; the lecturer, course and staffer queries then
 * filter on that object. The staffer query also needs CourseRepository to find which courses list
 * the staffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Confirmations (double opt-in, billing confirmations) in ITEM_CONFIRMATIONS. A billing
	/// confirmation holds the <see cref="BillableCourse" /> as JSON; the billing queries read it.
	/// </summary>
	public abstract class ConfirmationRepositoryBase : IConfirmationRepository
	{
		/// <summary>
		/// Only GetBillingConfirmationsByStaffer uses this, and only when at least one confirmation
		/// has a non-empty course id.
		/// </summary>
		public ICourseRepository CourseRepository { get; set; }

		public Confirmation GetConfirmationByToken(IOrmLiteDbContext dbContext, string token)
		{
			// A null or empty token returns null without querying. Otherwise Single yields the
			// matching row, or null when none matches.
			return token.IsNullOrEmpty() ? null : dbContext.Connection.Single<Confirmation>(x => x.Token == token);
		}

		/// <summary>
		/// The newest confirmation of the data context.
		/// </summary>
		public Confirmation GetConfirmationByDataContextId(IOrmLiteDbContext dbContext, ConfirmationContextType dataContextType, string dataContextId)
		{
			// All rows of the context are loaded and sorted in memory, newest CreatedAt first.
			// Null is returned when none exist.
			return dbContext.Connection.Select<Confirmation>(x => x.DataContextType == dataContextType && x.DataContextId == dataContextId)
				.OrderByDescending(x => x.CreatedAt)
				.FirstOrDefault();
		}

		public List<Confirmation> GetConfirmationsByDataContextIds(IOrmLiteDbContext dbContext, ConfirmationContextType dataContextType, List<string> dataContextIds, List<ConfirmationState> confirmationStates)
		{
			if (dataContextIds.IsNullOrEmpty())
				return new List<Confirmation>();

			// Duplicate ids are removed before they go into the query's Contains. A null or empty
			// state list applies no state filter.
			var ids = dataContextIds.Distinct().ToArray();
			return FilterStates(dbContext.Connection.Select<Confirmation>(x => x.DataContextType == dataContextType && ids.Contains(x.DataContextId)), confirmationStates);
		}

		public Confirmation SaveConfirmation(IOrmLiteDbContext dbContext, Confirmation confirmation)
		{
			dbContext.Connection.Save(confirmation);
			return confirmation;
		}

		/// <summary>
		/// Writes the state to the confirmation of the token; an unknown or expired token throws.
		/// </summary>
		public Confirmation Confirm(IOrmLiteDbContext dbContext, string token, ConfirmationState state)
		{
			var confirmation = GetConfirmationByToken(dbContext, token)
				?? throw new NotFoundException($"Bestätigung '{token}' nicht gefunden.");

			// ExpiresAt is compared with local time: a confirmation expiring at 10:00 still
			// confirms at exactly 10:00 and throws from 10:00:01 on. The new state is written
			// whatever the previous state was.
			if (confirmation.ExpiresAt < DateTime.Now)
				throw new cyvivanConnectArgumentException($"Bestätigung '{token}' ist abgelaufen ({confirmation.ExpiresAt}).");

			confirmation.State = state;
			confirmation.ModifiedAt = DateTime.Now;
			dbContext.Connection.Save(confirmation);
			return confirmation;
		}

		public virtual List<Confirmation> GetBillingConfirmationsByLecturerId(IOrmLiteDbContext dbContext, GlobalId userId, List<ConfirmationState> confirmationStates)
		{
			// Only LocalId is compared, so any id with the same local part matches.
			return GetBillingConfirmations(dbContext, confirmationStates, c => c.LecturerId.LocalId == userId.LocalId);
		}

		public virtual List<Confirmation> GetBillingConfirmationsByCourseIds(IOrmLiteDbContext dbContext, List<GlobalId> courseIds, List<ConfirmationState> confirmationStates)
		{
			// A null course list counts as empty and yields no confirmations.
			var ids = courseIds.Safe().Select(x => x.LocalId).ToHashSet();
			return GetBillingConfirmations(dbContext, confirmationStates, c => ids.Contains(c.CourseId.LocalId));
		}

		/// <summary>
		/// Billing confirmations of the courses the staffer is in charge of.
		/// </summary>
		public virtual List<Confirmation> GetBillingConfirmationsByStaffer(IOrmLiteDbContext dbContext, GlobalId userAccountId, List<ConfirmationState> confirmationStates)
		{
			var confirmations = GetBillingConfirmations(dbContext, confirmationStates, c => true);
			// The cast holds because GetBillingConfirmations sets DataContextObject on every row
			// it returns.
			var courseIds = confirmations.Select(c => ((BillableCourse)c.DataContextObject).CourseId.LocalId).Where(id => !id.IsNullOrEmpty()).Distinct().ToList();
			if (courseIds.Count == 0)
				return confirmations;

			// A course belongs to the staffer when one of its Staffers has an Id whose string form
			// equals userAccountId.LocalId, for example staffer 42 and LocalId "42".
			var stafferCourses = CourseRepository.GetCourseDetails(dbContext, courseIds, false)
				.Where(course => course.Staffers.Safe().Any(s => s.Id.ToString() == userAccountId.LocalId))
				.Select(course => course.CourseId)
				.ToHashSet();

			return confirmations.Where(c => stafferCourses.Contains(((BillableCourse)c.DataContextObject).CourseId.LocalId)).ToList();
		}

		/// <summary>
		/// The billing confirmations in the states whose billable course (set as DataContextObject)
		/// matches.
		/// </summary>
		protected List<Confirmation> GetBillingConfirmations(IOrmLiteDbContext dbContext, List<ConfirmationState> confirmationStates, Func<BillableCourse, bool> predicate)
		{
			var result = new List<Confirmation>();
			foreach (var confirmation in FilterStates(dbContext.Connection.Select<Confirmation>(x => x.DataContextType == ConfirmationContextType.BillableCourse), confirmationStates))
			{
				var billableCourse = confirmation.DataContext?.FromJson<BillableCourse>();
				// Rows without JSON, or whose JSON deserializes to null, are skipped. The
				// predicate sees only the deserialized course.
				if (billableCourse == null || !predicate(billableCourse))
					continue;

				confirmation.DataContextObject = billableCourse;
				result.Add(confirmation);
			}

			return result;
		}

		private static List<Confirmation> FilterStates(List<Confirmation> confirmations, List<ConfirmationState> states)
		{
			// A null or empty state list returns the input unfiltered. Otherwise only rows whose
			// State is in the list are kept.
			return states.IsNullOrEmpty() ? confirmations : confirmations.Where(c => states.Contains(c.State)).ToList();
		}
	}
}
