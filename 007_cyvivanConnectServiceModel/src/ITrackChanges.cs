/*
 * Tracks a database change action; SetDbChangeAction takes a callback that computes the new value,
 * a flag for deleted entries, and an optional filter that defaults to null.
 */
using System;

namespace cyvivan.Connect.ServiceModel
{
    public interface ITrackChanges
    {
        DbChangeAction DbChangeAction { get; }
        void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null);
    }
}
