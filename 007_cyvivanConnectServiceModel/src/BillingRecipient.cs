/*
 * Holds one billing recipient of a user account: the id of the link record, the linked person as a
 * GlobalId, its sort position, an optional external id and a pending change action. The two
 * convenience constructors build the GlobalId from a vendor id and a person id with
 * GlobalId.PersonType, then chain to the GlobalId constructor, which does all field assignment.
 * SetDbChangeAction lets a caller rewrite the change action through delegates.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Linked person data for user account
    /// </summary>
    [DataContract]
    public class BillingRecipient : ITrackChanges, IHasSortIndex
    {
        /// <summary>
        /// Get or set Id of UserLink record (not the linked person!)
        /// </summary>
        [DataMember, ApiMember(Name = "Id", DataType = "string", Description = "ID of link record", IsRequired = true)]
        public string Id { get; set; }

        /// <summary>
        /// Get or set person id
        /// </summary>
        [DataMember, ApiMember(Name = "PersonId", DataType = "string", Description = "ID of person record", IsRequired = true)]
        public GlobalId PersonId { get; set; }

        /// <summary>
        /// Sort order
        /// </summary>
        [DataMember, ApiMember(Name = "Sort", DataType = "int", Description = "Sort order", IsRequired = true)]
        public int SortIndex { get; set; }

        /// <remarks/>
        [DataMember, ApiMember(Name = "ExternalId", DataType = "string", Description = "Helper field for id values of external system (e.g. cyvivan.Connect.API). Can be used to map persons after update.", IsRequired = false)]
        public string ExternalId { get; set; }

        /// <remarks/>
        [DataMember, ApiMember(Name = "ChangeState", DataType = "ChangeStateEnum", Description = "Track changes of the following properties: UserName, DefaultBillToAddressId, LinkedPersonIds); 0=unchanged, 1=create, 2=update, 3=delete", IsRequired = true)]
        public DbChangeAction DbChangeAction { get; set; }

        /// <remarks/>
        public BillingRecipient(string vendorId, string personId, string id = "",
            DbChangeAction changeState = DbChangeAction.none) : this(
            new GlobalId(vendorId, GlobalId.PersonType, personId), id, changeState)
        {
        }

        /// <summary>
        /// Both other constructors end here. Here id defaults to an empty string and the change
        /// action to none, while the int overload passes "0" for its default id.
        /// </summary>
        public BillingRecipient(GlobalId personId, string id = "", DbChangeAction changeState = DbChangeAction.none)
        {
            Id = id;
            PersonId = personId;
            this.DbChangeAction = changeState;
        }

        /// <remarks/>
        public BillingRecipient(string vendorId, int personId, int id = 0,
            DbChangeAction changeState = DbChangeAction.none) : this(
            new GlobalId(vendorId, GlobalId.PersonType, personId), id.ToString(), changeState)
        {
        }

        /// <summary>
        /// Reassigns the action only when no filter is given or the filter accepts this instance.
        /// The delegate receives this object, and removeDeletedEntries is not read here.
        /// </summary>
        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue,
            Func<ITrackChanges, bool> filter = null)
        {
            if (filter == null || filter(this))
            {
                DbChangeAction = getNewChangeValue(this);
            }
        }

        /// <summary>
        /// Example: Id "7" with action none renders as "LinkedPerson: 7-", then the PersonId text,
        /// then "-none".
        /// </summary>
        public override string ToString()
        {
            return $"LinkedPerson: {Id}-{PersonId}-{DbChangeAction}";
        }
    }
}
