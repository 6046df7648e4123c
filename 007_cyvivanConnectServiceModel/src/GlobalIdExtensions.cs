using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace cyvivan.Connect.ServiceModel
{
    public static class GlobalIdExtensions
    {
		/// <summary>
		/// Matches "&lt;digits&gt;-&lt;letter, then letters, digits 2 or
		/// underscores&gt;-&lt;rest&gt;", case-insensitive. The rest may hold further dashes, so
		/// "36-order-offline-OFFLINE-100" splits into vendor "36", type "order" and local id
		/// "offline-OFFLINE-100".
		/// </summary>
		private static readonly Regex s_globalIdLike = new Regex(@"^([\d]+)-([a-z][a-z2_]*)-(.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// True only for non-blank input that matches the vendor-type-local pattern; local ids and
		/// "--" prefixed ids give false.
		/// </summary>
		public static bool IsGlobalId(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            // Only the returned flag is used here; the parsed value is discarded.
            return input.TryParse(out GlobalId _);
        }

        /// <returns>Boolean: true if it could be succesfully parsed as GlobalID, false if not. (triing to parse a parameter stated as localID would then return false)</returns>
        public static bool TryParse(this string input, out GlobalId result, string vendorId = "", string typeCode = "")
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                // Blank input still yields an id carrying the given fallbacks, with an empty
                // LocalId, so callers never get an uninitialised result.
                result = new GlobalId(vendorId, typeCode, string.Empty);
                return false;
            }

            // A leading "--" marks an explicitly local id. Vendor and type stay empty and the
            // fallbacks are ignored, so "--42" gives LocalId "42".
            if (input.StartsWith("--"))
            {
                result = new GlobalId(string.Empty, string.Empty, input.Substring(2));
                return false; //local = not fully qualified
            }

            Match match = s_globalIdLike.Match(input);

            // Groups.Count is always 4 for this pattern on success; the check only guards against
            // a changed pattern.
            if (match.Success && match.Groups.Count >= 4)
            {
                result = new GlobalId(match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value);
                return true;
            }
            // Anything not matching is taken whole as the local id and completed with the
            // fallbacks, e.g. "42" with vendor "7" and type "C" becomes ("7", "C", "42") while the
            // method still returns false.
            result = new GlobalId(vendorId, typeCode, input);
            return false;
        }

        /// <summary>
        /// Never fails: returns whatever TryParse built, parsed or fallback-completed.
        /// </summary>
        public static GlobalId ParseGlobalId(this string input, string vendorId = "", string typeCode = "")
        {
            TryParse(input, out GlobalId id, vendorId, typeCode);
            return id;
        }

        public static bool IsEmpty(this GlobalId item)
        {
            // Empty covers both GlobalId.Empty and any id whose local part is blank, even if
            // vendor and type are set.
            return item == GlobalId.Empty || string.IsNullOrWhiteSpace(item.LocalId);
        }

        public static bool IsEmpty(this GlobalId? item)
        {
            // Null counts as empty, so callers need no separate null check.
            return item == null || string.IsNullOrWhiteSpace(item.Value.LocalId);
        }

        /// <summary>
        /// Complete means all three parts are non-empty; whitespace-only parts still count as
        /// present here, unlike IsEmpty.
        /// </summary>
        public static bool IsComplete(this GlobalId item)
        {
            return !string.IsNullOrEmpty(item.VendorId) && !string.IsNullOrEmpty(item.TypeCode) &&
                   !string.IsNullOrEmpty(item.LocalId);
        }

        /// <summary>
        /// The temporary "TMP_C" type also counts as a course id; see RemoveTmpType.
        /// </summary>
        public static bool IsCourseId(this GlobalId id) => (id.TypeCode == GlobalId.CourseType || id.TypeCode == "TMP_C") && !IsEmpty(id);

        /// <summary>
        /// Completes a partial Global ID to a fully qualified ID by using 
        /// the VendorId and Type provided.
        /// </summary>
        /// <param name="item">The Global ID that should be completed</param>
        /// <param name="vendorId">Vendor ID. Use GlobalizeX extensions</param>
        /// <param name="typeCode">The type code of the ID</param>
        public static GlobalId AssertGlobalId(this GlobalId item, string vendorId, string typeCode)
        {
            // Complete ids are left untouched, so an existing vendor or type is never overwritten;
            // empty ids stay empty rather than gaining only vendor and type.
            if (IsComplete(item) || IsEmpty(item))
            {
                return item;
            }

            //Beide Richtungen sollen möglich sein:   
            //Wenn kein TypeCode angegeben wurde, wird das übergebene genommen.
            //UCWorkorder in CancelRegistration ist nutzt zum bespiel einen vollelndeten Typecode.
            //Personen Operationen setzen aber nur einen Global ID ohne Typecode
            return new GlobalId(string.IsNullOrEmpty(item.VendorId) ? vendorId : item.VendorId,
                                string.IsNullOrEmpty(item.TypeCode) ? typeCode : item.TypeCode, item.LocalId);
        }

        /// <summary>
        /// Drops vendor and type and keeps only the local part; the opposite of AssertGlobalId.
        /// </summary>
        public static GlobalId Localize(this GlobalId id) => new GlobalId(string.Empty, string.Empty, id.LocalId);

        /// <summary>
        /// Erzwingt den angegeben Typen
        /// </summary>
        public static GlobalId AssertType(this GlobalId id, string typeCode)
        {
            // The comparison ignores case, so "c" against "C" keeps the original spelling.
            // TypeCode must not be null here or Equals throws.
            if (!id.TypeCode.Equals(typeCode, StringComparison.CurrentCultureIgnoreCase))
            {
                return new GlobalId(id.VendorId, typeCode, id.LocalId);
            }
            return id;
        }

        /// <summary>
        /// Um sicher in DB einzutragen. Lösche TMP aus dem Typen nachdem es als Parameter übergeben wurde.
        /// </summary>
        public static GlobalId RemoveTmpType(this GlobalId id)
        {
            // Only complete ids are changed. Every "TMP_" occurrence is removed, so "TMP_C"
            // becomes "C".
            if (IsComplete(id) && id.TypeCode.Contains("TMP_"))
            {
                return new GlobalId(id.VendorId, id.TypeCode.Replace("TMP_", ""), id.LocalId);
            }

            return id;
        }

        #region WithoutType Extensions

        /// <summary>
        /// Assert and Force the Message to the Node
        /// </summary>
        /// <param name="item">The Global ID that should be completed</param>
        /// <param name="vendorId">Vendor ID</param>
        public static GlobalId AssertGlobalPersonId(this GlobalId item, string vendorId)
            => AssertGlobalId(item, vendorId, GlobalId.PersonType);

        /// <summary>
        /// Completes a message to be treated as a Course Global ID
        /// </summary>
        /// <param name="item">The Global ID that should be completed</param>
        /// <param name="vendorId">Vendor ID</param>
        public static GlobalId AssertGlobalCourseId(this GlobalId item, string vendorId) => AssertGlobalId(item, vendorId, GlobalId.CourseType);

        /// <summary>
        /// Completes a message to be treated as an Organization Global ID
        /// </summary>
        /// <param name="item">The Global ID that should be completed</param>
        /// <param name="vendorId">Vendor ID</param>
        public static GlobalId AssertGlobalOrganizationId(this GlobalId item, string vendorId) 
            => AssertGlobalId(item, vendorId, GlobalId.OrganizationType);

        #endregion WithoutType Extensions

        public static GlobalId Globalize(this string localId, string vendorId, string typeCode) => new GlobalId(vendorId, typeCode, localId);

        public static GlobalId Globalize(this int localId, string vendorId, string typeCode) => new GlobalId(vendorId, typeCode, localId);

        public static GlobalId Globalize(this int? localId, string vendorId, string typeCode) => new GlobalId(vendorId, typeCode, localId);

        #region TypedCode Extensions

        public static GlobalId GlobalizeId(this cyvivanConnectState state, string type, string localId) =>
                                                new GlobalId(state.VendorId, type, localId);

        public static GlobalId GlobalizeCategoryId(this cyvivanConnectState state, string localId) =>
                                                new GlobalId(state.VendorId, GlobalId.CategoriesType, localId);


        public static GlobalId GlobalizePersonId(this cyvivanConnectState state, string localId) =>
                                                new GlobalId(state.VendorId, GlobalId.PersonType, localId);

        /// <summary>
        /// Globalizes the localId by adding VendorId and the organization type.
        /// </summary>
        public static GlobalId GlobalizeOrganizationId(this cyvivanConnectState state, string localId) =>
                                                new GlobalId(state.VendorId, GlobalId.OrganizationType, localId);

        public static GlobalId GlobalizeOrganizationId(this cyvivanConnectState state, int? localId) =>
                                                new GlobalId(state.VendorId, GlobalId.OrganizationType, localId);

        public static GlobalId GlobalizePersonId(this cyvivanConnectState state, int? localId) =>
                                                new GlobalId(state.VendorId, GlobalId.PersonType, localId);

        public static GlobalId GlobalizeLecturerId(this cyvivanConnectState state, string localId) =>
                                               new GlobalId(state.VendorId, GlobalId.LecturerType, localId);

        public static GlobalId GlobalizeLecturerId(this cyvivanConnectState state, int? localId) =>
                                               new GlobalId(state.VendorId, GlobalId.LecturerType, localId);

        public static GlobalId GlobalizeImageId(this cyvivanConnectState state, string localId) =>
                                                new GlobalId(state.VendorId, GlobalId.ImageType, localId);

        public static GlobalId GlobalizeCourseId(this cyvivanConnectState state, string localCourseId) =>
                                         new GlobalId(state.VendorId, GlobalId.CourseType, localCourseId);


        public static GlobalId GetGlobalCourseId(this cyvivanConnectState state, CourseStatus course)
        {
            if (course == null)
            {
                return GlobalId.Empty;
            }

            // Without a vendor the course keeps its own GlobalId, or else its CourseId is parsed
            // as a full id.
            if (state == null || state.VendorId.IsNullOrEmpty())
            {
                return !IsEmpty(course.GlobalId) ? course.GlobalId : GlobalId.Parse(course.CourseId);
            }

            // With a vendor known, a course lacking a GlobalId gets one built from its CourseId as
            // the local part.
            if (IsEmpty(course.GlobalId))
            {
                return new GlobalId(state.VendorId, GlobalId.CourseType, course.CourseId);
            }

            return course.GlobalId;
        }

        public static string GetLocalId(this CourseStatus course)
        {
            if (course == null)
            {
                return string.Empty;
            }

            // Prefers the local part of the GlobalId and falls back to the raw CourseId.
            return !IsEmpty(course.GlobalId) ? course.GlobalId.LocalId : course.CourseId;
        }

        public static GlobalId GlobalizeCourseId(this cyvivanConnectState state, int? localCourseId) =>
                                               new GlobalId(state.VendorId, GlobalId.CourseType, localCourseId);

        public static GlobalId GlobalizeCourseId(this string localCourseId, string vendorId) =>
                                               new GlobalId(vendorId, GlobalId.CourseType, localCourseId);
                                               
        #endregion TypedCode Extensions

        /// <summary>
        /// Returns the internal id given a orderId or cartId from a offline created order.
        /// </summary>
        /// <remarks>
        /// The IdNumberingStrategy OrderOfflineIdGenerator generates an IdString like "36-order-offline-OFFLINE-100123123123" an this Method
        /// searches for the InternalId 100123123123
        /// </remarks>
        public static bool TryParseInternalIdFromOfflineCartId(this string orderIdOrCartId, out long internalId)
        {
            GlobalId id = orderIdOrCartId.ParseGlobalId();
			// Only complete ids of the offline cart type are considered; everything else gives
			// false with internalId 0.
			if(id.IsComplete() && id.TypeCode == GlobalId.CartOfflineType)
			{
                // Takes the part after the last dash: "offline-OFFLINE-100123123123" gives
                // "100123123123"; a local id without a dash is parsed whole.
                string[] list = id.LocalId.Split('-');
                return long.TryParse(list[list.Length - 1], out internalId);
			}
			else
			{
                internalId = 0;
                return false;
			}
        }

        /// <summary>
        /// Completes every person reference on the account in place with the vendor and person
        /// type; ids that are already complete or empty are kept as they are.
        /// </summary>
        public static void GlobalizeUserAccount(this UserAccount user, string vendorId)
        {
            if (user == null)
            {
                return;
            }

            // Id is replaced, not mutated, since GlobalId is handled as a value throughout.
            user.Id = user.Id.AssertGlobalPersonId(vendorId);
            if (!user.PersonList.IsNullOrEmpty())
            {
                foreach (Person person in user.PersonList)
                {
                    person.PersonId = person.PersonId.AssertGlobalPersonId(vendorId);
                }
            }

            if (user.BankAccounts != null)
            {
                foreach (BankAccount bank in user.BankAccounts)
                {
                    bank.AccountHolderId = bank.AccountHolderId.AssertGlobalPersonId(vendorId);
                }
            }

            if (user.BillingRecipients != null)
            {
                foreach (BillingRecipient contact in user.BillingRecipients)
                {
                    contact.PersonId = contact.PersonId.AssertGlobalPersonId(vendorId);
                }
            }

            if (user.LinkedPersons != null)
            {
                foreach (LinkedPerson linked in user.LinkedPersons)
                {
                    linked.PersonId = linked.PersonId.AssertGlobalPersonId(vendorId);
                }
            }
        }

        /// <summary>
        /// Opposite of GlobalizeUserAccount: strips vendor and type from the same set of person
        /// references.
        /// </summary>
        public static void LocalizeUserAccount(this UserAccount user)
        {
            if (user == null)
            {
                return;
            }

            user.Id = user.Id.Localize();

            if (!user.PersonList.IsNullOrEmpty())
            {
                foreach (Person person in user.PersonList)
                {
                    person.PersonId = person.PersonId.Localize();
                }
            }

            if (user.BankAccounts != null)
            {
                foreach (BankAccount bank in user.BankAccounts)
                {
                    bank.AccountHolderId = bank.AccountHolderId.Localize();
                }
            }

            if (user.BillingRecipients != null)
            {
                foreach (BillingRecipient contact in user.BillingRecipients)
                {
                    contact.PersonId = contact.PersonId.Localize();
                }
            }

            if (user.LinkedPersons != null)
            {
                foreach (LinkedPerson linked in user.LinkedPersons)
                {
                    linked.PersonId = linked.PersonId.Localize();
                }
            }
        }
    }
}
