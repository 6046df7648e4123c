/*
 * Stores per-user settings as named groups, each group a dictionary of named values. Reads can be
 * limited to a list of groups, which is null by default. Writes and deletes come in one-group and
 * many-group overloads.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IUserSettingsRepository
    {
        Dictionary<string, Dictionary<string, object>> GetUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, List<string> groups = null);
        void SetUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, Dictionary<string, Dictionary<string, object>> userSettings);
        void SetUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, string group, Dictionary<string, object> settings);
        void DeleteUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, string group);
        void DeleteUserSettings(IOrmLiteDbContext dbContext, GlobalId userId, List<string> groups);
    }
}
