/*
 * Flat data contract that puts a local registration (course, person, registration, level, online
 * seat) next to the master vendor and master course ids and the last import time. It carries the
 * same fields as CooperationCourseAttendee and CooperationCourse side by side.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class ExportCoopRegistrationsContext
    {
        [DataMember]
        public string CourseId { get; set; }

        [DataMember]
        public int PersonId { get; set; }

        [DataMember]
        public int RegistrationId { get; set; }

        [DataMember]
        public long MasterVendorId { get; set; }

        [DataMember]
        public string MasterCourseId { get; set; }

        [DataMember]
        public RegistrationLevel RegistrationLevel { get; set; }

        [DataMember]
        public bool OnlineSeat { get; set; }

        [DataMember]
        public DateTime? LastRegistrationImportAt { get; set; }

        /// <summary>
        /// Tags the record with the kind of database change it stands for.
        /// </summary>
        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }
    }
}
