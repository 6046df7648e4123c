/*
 * Lets users, data-entry staff, admins and functionaries read, write and delete per-account
 * settings that are grouped by name. Each endpoint requires a request and a non-empty
 * UserAccountId, then passes the database context and the request values straight to the settings
 * repository.
 */
#region Using Directives

using System.Drawing.Imaging;
using System.Web;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Data;
using ServiceStack.FluentValidation;
using ServiceStack.IO;
using ServiceStack.Messaging;
using ServiceStack.Model;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack.Web;
using ServiceStack.Auth;
using ServiceStack.Logging;

#endregion Using Directives

namespace cyvivan.Connect.ServiceInterface
{
    public class UserSettingsService : ServiceBase
    {
        /// <summary>
        /// All storage and filtering of settings is done by this repository. The service adds only
        /// argument checks and response wrapping.
        /// </summary>
        public IUserSettingsRepository UserSettingsRepository { get; set; }
        
        public UserSettingsService()
        {
            log.Debug("UserSettingsService created.");
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.DataEntry,
                UserAccountRole.Admin,
                UserAccountRole.Functionary
            })]
        public GetUserSettingsResponse Any(GetUserSettings request)
        {
            request.ThrowIfNull("request");
            request.UserAccountId.ThrowIfEmpty("UserAccountId");

            // Groups is passed through unchanged to select which settings are returned. The
            // response echoes the account id alongside the settings.
            var userSettings = UserSettingsRepository.GetUserSettings(DbContext, request.UserAccountId, request.Groups);

            return new GetUserSettingsResponse()
            {
                UserAccountId = request.UserAccountId,
                UserSettings = userSettings
            };
        }
        
        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.DataEntry,
                UserAccountRole.Admin,
                UserAccountRole.Functionary
            })]
        public SetUserSettingsResponse Any(SetUserSettings request)
        {
            request.ThrowIfNull("request");
            request.UserAccountId.ThrowIfEmpty("UserAccountId");

            // Group and Settings go to the repository as received. The empty response means the
            // write completed without an exception.
            UserSettingsRepository.SetUserSettings(DbContext, request.UserAccountId, request.Group, request.Settings);

            return new SetUserSettingsResponse();
        }
                
        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.DataEntry,
                UserAccountRole.Admin,
                UserAccountRole.Functionary
            })]
        public DeleteUserSettingsResponse Any(DeleteUserSettings request)
        {
            request.ThrowIfNull("request");
            request.UserAccountId.ThrowIfEmpty("UserAccountId");

            // Removes the account's settings for the given Group and returns an empty response on
            // success.
            UserSettingsRepository.DeleteUserSettings(DbContext, request.UserAccountId, request.Group);

            return new DeleteUserSettingsResponse();
        }
    }
}
