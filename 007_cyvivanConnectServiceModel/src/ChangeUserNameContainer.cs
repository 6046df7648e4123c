/*
 * Carries a requested new user name with a change action, which the attribute says must be set to
 * 'update' for the name change. SetDbChangeAction rewrites that action through a caller-supplied
 * delegate, optionally gated by a filter.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Container for updating new user name
    /// </summary>
    [DataContract]
    public class ChangeUserNameContainer : ITrackChanges
    {
        /// <remarks/>
        [DataMember,
         ApiMember(Name = "DbChangeAction", DataType = "DbChangeAction", Description = "Set to 'update' to change user name",
             IsRequired = true)]
        public DbChangeAction DbChangeAction { get; set; }

        /// <remarks/>
        [DataMember, ApiMember(Name = "NewUserName", DataType = "string", Description = "New user name", IsRequired = true)]
        public string NewUserName { get; set; }

        /// <summary>
        /// With a null filter the delegate's result is always assigned. removeDeletedEntries has no
        /// effect here.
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
