using System;
using ServiceStack;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel.DataContracts;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Password change request. NewValue is meant to be applied when DbChangeAction is set to
    /// update.
    /// </summary>
    [DataContract]
    public class PasswordContainer : ITrackChanges
    {
        [ApiMember(Name = "DbChangeAction", DataType = "DbChangeAction", Description = "Set to 'update' to change password", IsRequired = true)]
        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }

        [ApiMember(Name = "NewValue", DataType = "string", Description = "New password", IsRequired = true)]
        [DataMember]
        public string NewValue { get; set; }

        /// <summary>
        /// Configures the DbChangeAction (= state the entity in the model should be put after a save operation has
        /// been performed) - and allows to remove (forget) entries that should be deleted after save operation.
        /// </summary>
        /// <param name="removeDeletedEntries"></param>
        /// <param name="getNewChangeValue"></param>
        /// <param name="filter"></param>
        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null)
        {
            // A null filter applies getNewChangeValue unconditionally. removeDeletedEntries has no
            // effect on this single object.
            if (filter == null || filter(this))
                DbChangeAction = getNewChangeValue(this);
        }

    }
}
