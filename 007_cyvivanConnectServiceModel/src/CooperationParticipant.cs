/*
 * Change-tracked data contract for one vendor taking part in a cooperation course. It links the
 * vendor's own course to the master vendor's course and holds registration counts and the
 * registration list. SetDbChangeAction assigns this entry's DbChangeAction through a
 * caller-supplied callback, optionally gated by a filter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class CooperationParticipant : ITrackChanges
    {
        [DataMember]
        public long VendorId { get; set; }

        [DataMember]
        public string VendorName { get; set; }

        [DataMember]
        public GlobalId CourseId { get; set; }
        [DataMember]

        public long MasterVendorId { get; set; }

        [DataMember]
        public GlobalId MasterCourseId { get; set; }

        [DataMember]
        public int RegistrationCount { get; set; }

        [DataMember]
        public int RegistrationOnlineCount { get; set; }

        [DataMember]

        public List<CooperationRegistration> Registrations { get; set; }

        [DataMember]
        public DateTime? ModifiedDate { get; set; }

        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }

        /// <summary>
        /// Registrations are not visited here, so each nested CooperationRegistration needs its own
        /// call to get its change action set.
        /// </summary>
        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null)
        {
            if (filter == null || filter((ITrackChanges)this))
            {
                this.DbChangeAction = getNewChangeValue((ITrackChanges)this);
            }
        }
    }
}
