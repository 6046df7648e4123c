/*
 * A flat portal registration row that serves as a message payload and, through its OrmLite Alias
 * and AutoIncrement attributes, as a database table record. Course, person, order and fee data sit
 * side by side in one row.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    [Alias( TABLE_NAME )]
    public class PortalRegistration : IHasId< long >
    {
        public const string TABLE_NAME = "ITEM_PORTAL_REGS";

        /// <summary>
        /// Assigned by the database on insert, so new rows are sent with 0.
        /// </summary>
        [AutoIncrement]
        [DataMember]
        public long Id { get; set; }

        [DataMember] public String BillingKey        { get; set; }
        /// <summary>
        /// Nullable: no value until the row has been imported.
        /// </summary>
        [DataMember] public DateTime? ImportedAt      { get; set; }
        [DataMember] public String PortalVendorId    { get; set; }
        [DataMember] public String VendorId          { get; set; }
        [DataMember] public String VendorName        { get; set; }
        /// <summary>
        /// A plain bool, so a row without explicit data counts as not cancelled.
        /// </summary>
        [DataMember] public Boolean Cancelled         { get; set; }
        [DataMember] public String CourseNumber      { get; set; }
        [DataMember] public String Period            { get; set; }
        [DataMember] public GlobalId CourseId               { get; set; }
        [DataMember] public String CourseTitle       { get; set; }
        [DataMember] public DateTime? StartDate         { get; set; }
        [DataMember] public DateTime? EndDate           { get; set; }
        /// <summary>
        /// The three fee fields are nullable decimals, so a missing fee stays null instead of
        /// becoming 0.
        /// </summary>
        [DataMember] public decimal? FullCourseFee      { get; set; }
        [DataMember] public decimal? BasicCourseFee     { get; set; }
        [DataMember] public decimal? BilledBasicCourseFee { get; set; }
        [DataMember] public GlobalId PersonId             { get; set; }
        [DataMember] public GlobalId RegistrationId       { get; set; }
        [DataMember] public String OrderId            { get; set; }
        /// <summary>
        /// Stores the registration level of this row.
        /// </summary>
        [DataMember] public RegistrationLevel RegistrationLevel   { get; set; }
        [DataMember] public DateTime? OrderDate         { get; set; }
        [DataMember] public String PostalCode         { get; set; }
        [DataMember] public String FirstName          { get; set; }
        [DataMember] public String LastName           { get; set; }
        [DataMember] public String Mail               { get; set; }
    }
}
