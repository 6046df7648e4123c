using System;
using JetBrains.Annotations;
using ServiceStack;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel.DataContracts;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Link from a user account to a person record, with change state and sort order.
    /// </summary>
    [DataContract]
    public class LinkedPerson : ITrackChanges, IHasSortIndex
    {
        [ApiMember(Name = "Id", DataType = DataTypes.String, Description = "ID of link record", IsRequired = true)]
        [DataMember]
        public string Id { get; set; }

        [ApiMember(Name = "PersonId", DataType = DataTypes.String, Description = "ID of person record", IsRequired = true)]
        [DataMember]
        public GlobalId PersonId { get; set; }

        [ApiMember(Name = "ExternalId", DataType = DataTypes.String, Description = "Helper field for id values of external system (e.g. cyvivan.Connect.API). Can be used to map persons after update.", IsRequired = false)]
        [DataMember]
        public string ExternalId { get; set; }

        [ApiMember(Name = "ChangeState", DataType = "ChangeStateEnum", Description = "Track changes of the following properties: UserName, DefaultBillToAddressId, LinkedPersonIds); 0=unchanged, 1=create, 2=update, 3=delete", IsRequired = true)]
        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }

        [ApiMember(Name = nameof(SortIndex), IsRequired = false, Description = "Sort index", DataType = DataTypes.Int)] [DataMember] public int SortIndex { get; set; }

        /// <summary>
        /// Id defaults to an empty string and the change state defaults to none.
        /// </summary>
        public LinkedPerson(GlobalId personId, string id = "", DbChangeAction changeState = DbChangeAction.none)
        {
            Id = id;
            PersonId = personId;
            DbChangeAction = changeState;
        }

        // Helper constructor for DB operations (some call can use an integer id and/or integer personId without any prefix... ugly and needs to be cleaned up, sometime)
        public LinkedPerson(
            [AspMvcValue] string vendorId,
            [AspMvcValue] int personId,
            [AspMvcValue] int id = 0,
            DbChangeAction changeState = DbChangeAction.none) :
            this(new GlobalId(vendorId, GlobalId.PersonType, personId), id.ToString(), changeState)
        {
        }

        // Helper constructor for DB operations...
        public LinkedPerson(
            [AspMvcValue] string vendorId,
            [AspMvcValue] string personId,
            [AspMvcValue] int id = 0,
            DbChangeAction changeState = DbChangeAction.none) :
            this(new GlobalId(vendorId, GlobalId.PersonType, personId), id.ToString(), changeState)
        {
        }

        /// <summary>
        /// Configures the DbChangeAction (= state the entity in the model should be put after a save operation has
        /// been performed) - and allows to remove (forget) entries that should be deleted after save operation.
        /// </summary>
        /// <param name="removeDeletedEntries"></param>
        /// <param name="getNewChangeValue"></param>
        /// <param name="filter"></param>
        public void SetDbChangeAction(
            [AspMvcValue] bool removeDeletedEntries,
            [JetBrains.Annotations.NotNull] Func<ITrackChanges, DbChangeAction> getNewChangeValue, [CanBeNull] Func<ITrackChanges, bool> filter = null)
        {
            if (filter == null || filter(this))
            {
                DbChangeAction = getNewChangeValue(this);
            }
        }

        public override string ToString()
        {
            return $"LinkedPerson: {Id}-{PersonId}-{DbChangeAction}";
        }
    }
}
