using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Container for agreements of user (nl/2)
    /// </summary>
    [DataContract]
    public class AgreementsContainer : ITrackChanges
    {
        /// <remarks/>
        [DataMember,
         ApiMember(Name = "DbChangeAction", DataType = "DbChangeAction", Description = "Set to 'update' to change user name",
             IsRequired = true)]
        public DbChangeAction DbChangeAction { get; set; }

        /// <summary>
        /// Get or set newsletter
        /// </summary>
        [DataMember, ApiMember(Name = "Newsletter", DataType = "bool?", Description = "accepted newsletter", IsRequired = true)]
        public bool? Newsletter { get; set; }

        /// <summary>
        /// Get or set privacy policy
        /// </summary>
        [DataMember, ApiMember(Name = "PrivacyPolicy", DataType = "bool?", Description = "accepted privacy policy", IsRequired = true)]
        public bool? PrivacyPolicy { get; set; }
        /// <summary>
        /// Get or set postal newsletter (currently only used by the Lissy import)
        /// </summary>
        [DataMember, ApiMember(Name = "NewsletterPostal", DataType = "bool?", Description = "accepted postal newsletter (currently only lissy)", IsRequired = true)]
        public bool? NewsletterPostal { get; set; }

        /// <summary>
        /// A null filter applies the new action unconditionally; otherwise only when the filter
        /// accepts this container. All three agreement flags share this single DbChangeAction, so
        /// every flag is written or skipped together, never one flag alone.
        /// </summary>
        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue,
            Func<ITrackChanges, bool> filter = null)
        {
            if (filter == null || filter(this))
            {
                DbChangeAction = getNewChangeValue(this);
            }
        }
    }
}
