/*
 * Describes one contact entry such as a phone number or e-mail address: its type, label, value,
 * whether it may be used for promotion, its sort position and a pending change action.
 * SetDbChangeAction replaces the change action when an optional filter accepts the entry, and
 * ToString joins every field into one line.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Contact entry of user name
    /// </summary>
    [DataContract]
    public class ContactEntry : ITrackChanges, IHasSortIndex
    {
        /// <remarks/>
        [DataMember, ApiMember(Name = "Id", DataType = "string", Description = "Id of ContactEntry", IsRequired = true)]
        public string Id { get; set; }
        /// <remarks/>
        [DataMember,
         ApiMember(Name = "Type", DataType = "ContactEntryType", Description = "Type of ContactEntry, e.g. phone, email",
             IsRequired = true)]
        public DbChangeAction DbChangeAction { get; set; }
        /// <remarks/>
        [DataMember,
         ApiMember(Name = "Type", DataType = "ContactEntryType", Description = "Type of ContactEntry, e.g. phone, email",
             IsRequired = true)]
        public ContactEntryType Type { get; set; }

        /// <remarks/>
        [DataMember,
         ApiMember(Name = "Label", DataType = "string", Description = "Label for Entry, e.g. 'Phone (Home)' or 'Phone (Work)'",
             IsRequired = true)]
        public string Label { get; set; }
        /// <remarks/>
        [DataMember,
         ApiMember(Name = "Value", DataType = "string", Description = "Value of entry, that is email adress, phone number",
             IsRequired = true)]
        public string Value { get; set; }
        /// <remarks/>
        [DataMember,
         ApiMember(Name = "PromotionalUse", DataType = "boolean", Description = "Entry can be used for newsletter, etc.",
             IsRequired = true)]
        public bool PromotionalUse { get; set; }
        /// <remarks/>
        [DataMember,
         ApiMember(Name = "Sort", DataType = "int", Description = "Order of entry", IsRequired = true)]
        public int SortIndex { get; set; }

        /// <summary>
        /// The delegate receives this entry and its return value becomes the new action. A null
        /// filter means the entry is always updated, and removeDeletedEntries is not consulted.
        /// </summary>
        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> setNewChangeValue, Func<ITrackChanges, bool> filter = null)
        {
            if (filter == null || filter(this))
            {
                DbChangeAction = setNewChangeValue(this);
            }
        }

        /// <summary>
        /// Example: SortIndex 1, action none, Id "5", Label "Work", Value "123" and PromotionalUse
        /// false give "1-none-5-", then the Type name, then "-Work: 123 (False)".
        /// </summary>
        public override string ToString()
        {
            return $"{SortIndex}-{DbChangeAction}-{Id}-{Type}-{Label}: {Value} ({PromotionalUse})";
        }

    }
}
