using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// The session of the request or message being handled (ambient per async flow), and role
    /// checks on sessions: a role holds another when (role &amp; other) == other.
    /// </summary>
    public static class AuthExtensions
    {
        private const string SESSION_KEY = "__cyvivanConnectSession";

        public static bool TryGetSessionData(out SessionData sessionData)
        {
            sessionData = RequestContext.Instance.Items[SESSION_KEY] as SessionData;
            return sessionData != null;
        }

        /// <summary>null clears the ambient session.</summary>
        public static void SetSessionData(SessionData sessionData)
        {
            RequestContext.Instance.Items[SESSION_KEY] = sessionData;
        }

        public static bool HasRole(this SessionData session, UserAccountRole role)
        {
            return session?.Roles != null && session.Roles.Any(r => (r & role) == role);
        }

        public static bool HasRole(this IAuthenticatedRequest request, UserAccountRole role)
        {
            return request.ToSession().HasRole(role);
        }

        /// <summary>The request's session, else the ambient one.</summary>
        public static SessionData ToSession(this IAuthenticatedRequest request)
        {
            if (request?.Session != null)
                return request.Session;
            return TryGetSessionData(out var session) ? session : null;
        }

        /// <summary>A session that only may read (a token handed out in mails), not a full login.</summary>
        public static bool IsReadonlyUser(this SessionData session)
        {
            return session.HasRole(UserAccountRole.UserReadonly) && !session.HasRole(UserAccountRole.User);
        }
    }
}
