/*
 * Stores and loads per-user settings groups through OrmLite, with one UserSettings row per user
 * id, user type code and group name. Reads return a dictionary from group name to settings. Writes
 * look up the existing row, create it if absent, replace its settings and save it. The bulk set
 * and delete overloads loop over the single-group versions, so each group costs its own database
 * round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Repository base that supports CRUD operations for user settings.
    /// </summary>
    public abstract class UserSettingsRepositoryBase : IUserSettingsRepository
    {
        public cyvivanConnectState State { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }

        #region CRUD methods

        /// <summary>
        /// The user's settings by group; all groups when none are given.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> GetUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, List<string> groups = null)
        {
            // Both the numeric id and the type code are matched, because the same number can
            // belong to different kinds of user.
            var userSettings = dbContext.Connection.Select<UserSettings>(s => s.UserId == userId.ToInt() && s.UserType == userId.TypeCode);
            // A null groups list returns all groups, while an empty list returns none.
            // ToDictionary throws if two rows share a group name.
            return userSettings
                .Where(s => groups == null || groups.Contains(s.SettingsGroup))
                .ToDictionary(s => s.SettingsGroup, s => s.Settings);
        }

        public void SetUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, Dictionary<string, Dictionary<string, object>> userSettings)
        {
            foreach (var val in userSettings)
                SetUserSettings(dbContext, userId, val.Key, val.Value);
        }

        public void SetUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, string group, Dictionary<string, object> settings)
        {
            // Single yields null when no row matches, which leads to a new row below. CreatedAt is
            // set only on that new row.
            var set = dbContext.Connection.Single<UserSettings>(s => s.UserId == userId.ToInt() && s.UserType == userId.TypeCode && s.SettingsGroup == group);

            // add new?
            if (set == null)
                set = new UserSettings()
                          {
                              UserId = userId.ToInt(),
                              UserType = userId.TypeCode,
                              CreatedAt = DateTime.Now,
                              SettingsGroup = group,
                          };

            set.Settings = settings;
            set.UpdatedAt = DateTime.Now;

            // Save inserts the new row, whose Id is still 0 and filled from the sequence, or
            // updates the existing one.
            dbContext.Connection.Save(set);
        }

        public void DeleteUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, string group)
        {
            dbContext.Connection.Delete<UserSettings>(s => s.UserId == userId.ToInt() && s.UserType == userId.TypeCode && s.SettingsGroup == group);
        }

        public void DeleteUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, List<string> groups)
        {
            // A null list deletes nothing.
            foreach (var group in groups ?? new List<string>())
                DeleteUserSettings(dbContext, userId, group);
        }

        #endregion
    }
}
