/*
 * Extends Attendant with the stored row for an attendee: a generated Id, a link to its order
 * detail, referenced registrations, coupons and an invoice date, plus computed views that are
 * neither stored nor serialized. InternalId is not stored itself; it is built from and parsed into
 * InternalRegistrations as a pipe-separated list. A UserAccount is held only to resolve Person and
 * must be supplied through the constructor, Create, Clone or SetUserAccount. Create, Clone and
 * ToAttendant copy the shared fields between the plain and internal forms.
 */
namespace cyvivan.Connect.ServiceInterface
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using ServiceModel;
	using ServiceStack;
	using ServiceStack.DataAnnotations;
	using ServiceStack.Model;

	[DataContract]
	[Alias(TABLE_NAME)]
	public class InternalAttendant : Attendant, IHasId<long>
	{
		public const string TABLE_NAME = "ITEM_ATTS";
		/// <summary>
		/// Person returns null until this is set, for example on instances built with the
		/// parameterless constructor.
		/// </summary>
		private UserAccount _userAccount;

		[AutoIncrement]
		public long Id { get; set; }

		[DataMember]
		[Reference]
		public List<InternalRegistration> InternalRegistrations { get; set; }

		[References(typeof(InternalOrderDetail))]
		public long OrderDetailsId { get; set; }

		[DataMember]
		public List<Coupon> Coupons { get; set; }

		[DataMember]
		public DateTime? PortalInvoiceDate { get; set; }

		[Ignore]
		[IgnoreDataMember]
		public Person Person => _userAccount?.GetPerson(PersonId);

		[Ignore]
		[IgnoreDataMember]
		public int QtyOthers => Quantity > 1 ? Quantity - 1 : 0;

		[Ignore]
		[IgnoreDataMember]
		public bool IsNormalRegistration => RegistrationLevel == RegistrationLevel.Normal;

		[Ignore]
		[IgnoreDataMember]
		public bool IsWaitingList => RegistrationLevel == RegistrationLevel.WaitingList;

		/// <summary>
		/// The attendee holds a seat (booked or reserved); a paid reservation turns into a booking
		/// only for these, the others go on the waiting list.
		/// </summary>
		[Ignore]
		[IgnoreDataMember]
		public bool IsValidated => RegistrationLevel == RegistrationLevel.Normal || RegistrationLevel == RegistrationLevel.Reservation;

		[Ignore]
		public override string InternalId
		{
			get
			{
				// Registration ids 12 and 34 give "12|34"; a null or empty list gives an empty
				// string.
				return InternalRegistrations.IsNullOrEmpty()
						   ? string.Empty
						   : InternalRegistrations.Select(x => x.InternalId.ToString()).ConcatStrings("|");
			}
			set
			{
				// A null or empty value resets the list to empty rather than leaving it null.
				if (value.IsNullOrEmpty())
				{
					InternalRegistrations = new List<InternalRegistration>();
					return;
				}

				var intIds = value.Split('|');
				if (intIds.IsNullOrEmpty())
				{
					InternalRegistrations = new List<InternalRegistration>();
					return;
				}

				// Rebuilds the whole list, so "12|34" yields two registrations that carry only
				// their InternalId, and any other registration data held before is replaced.
				InternalRegistrations = intIds.Select(s => new InternalRegistration { InternalId = s.ToInt64() }).ToList();
			}
		}

		[Ignore]
		[IgnoreDataMember]
		public string LocalizedRegistrationLevel => RegistrationLevel.Localize();

		[Ignore]
		[IgnoreDataMember]
		public bool HasOptionalItems =>
			OptionalItems != null && OptionalItems.Any(x => x.Quantity > 0);

		[Ignore]
		[IgnoreDataMember]
		public decimal? OptionalItemsTotalFee =>
			OptionalItems?.Where(y => y.TotalFee.HasValue).Sum(x => x.TotalFee) ?? 0;

		[Ignore]
		[IgnoreDataMember]
		public bool HasTaxes =>
			!Fees?.IncludedTaxes.IsNullOrEmpty() ?? false;

		public InternalAttendant()
		{
		}

		public InternalAttendant(UserAccount user)
		{
			_userAccount = user;
		}

		/// <summary>
		/// InternalId goes through its setter, so registrations are rebuilt from the ids. Id,
		/// OrderDetailsId, Coupons and PortalInvoiceDate keep their defaults.
		/// </summary>
		public static InternalAttendant Create(UserAccount user, Attendant attendee) =>
			new InternalAttendant(user)
			{
				PersonId = attendee.PersonId,
				InternalId = attendee.InternalId,
				ExternalId = attendee.ExternalId,
				RegistrationLevel = attendee.RegistrationLevel,
				Quantity = attendee.Quantity,
				MandateId = attendee.MandateId,
				Fees = attendee.Fees,
				AlternateFeeGroup = attendee.AlternateFeeGroup,
				Variations = attendee.Variations,
				Note = attendee.Note,
				OptionalItems = attendee.OptionalItems,
				InvoiceNumber = attendee.InvoiceNumber,
				DynamicData = attendee.DynamicData,
				DiscountName = attendee.DiscountName,
				DiscountSource = attendee.DiscountSource
			};

		/// <summary>
		/// Copies the same fields as Create plus PortalInvoiceDate and keeps the same user account.
		/// Id, OrderDetailsId and Coupons are not copied.
		/// </summary>
		public InternalAttendant Clone() =>
			new InternalAttendant(_userAccount)
			{
				PersonId = PersonId,
				InternalId = InternalId,
				ExternalId = ExternalId,
				RegistrationLevel = RegistrationLevel,
				Quantity = Quantity,
				MandateId = MandateId,
				Fees = Fees,
				AlternateFeeGroup = AlternateFeeGroup,
				Variations = Variations,
				Note = Note,
				OptionalItems = OptionalItems,
				InvoiceNumber = InvoiceNumber,
				DynamicData = DynamicData,
				DiscountName = DiscountName,
				DiscountSource = DiscountSource,
				PortalInvoiceDate = PortalInvoiceDate
			};

		/// <summary>
		/// Lets an instance built without an account resolve Person afterwards.
		/// </summary>
		public void SetUserAccount(UserAccount user)
		{
			_userAccount = user;
		}

		/// <summary>
		/// Drops the internal-only data: Id, order link, coupons and invoice date.
		/// </summary>
		public Attendant ToAttendant() =>
			new Attendant
			{
				PersonId = PersonId,
				InternalId = InternalId,
				ExternalId = ExternalId,
				RegistrationLevel = RegistrationLevel,
				Quantity = Quantity,
				MandateId = MandateId,
				Fees = Fees,
				OptionalItems = OptionalItems,
				AlternateFeeGroup = AlternateFeeGroup,
				Variations = Variations,
				Note = Note,
				InvoiceNumber = InvoiceNumber,
				DynamicData = DynamicData,
				DiscountName = DiscountName,
				DiscountSource = DiscountSource
			};
	}
}
