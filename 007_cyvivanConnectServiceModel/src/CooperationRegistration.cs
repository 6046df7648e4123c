/*
 * Change-tracked data contract for one person's registration in a cooperation course: ids,
 * registration level, whether an online seat is booked, and contact details. Its SetDbChangeAction
 * follows the same filter-then-assign pattern as CooperationParticipant.
 */
using System.Runtime.Serialization;
using System;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CooperationRegistration : ITrackChanges
    {
        [DataMember]
        public GlobalId PersonId { get; set; }

        [DataMember]
        public GlobalId RegistrationId { get; set; }

        [DataMember]
        public RegistrationLevel RegistrationLevel { get; set; }

        [DataMember]
        public bool OnlineSeat { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Gender { get; set; }

        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }

        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null)
        {
            // A null filter means every call assigns a new value; otherwise a filter returning
            // false leaves DbChangeAction at its previous value.
            if (filter == null || filter((ITrackChanges)this))
                this.DbChangeAction = getNewChangeValue((ITrackChanges)this);
        }
    }
}
