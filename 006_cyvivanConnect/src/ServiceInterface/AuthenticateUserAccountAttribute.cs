using System;
using System.Linq;
using ServiceStack;
using ServiceStack.Web;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Lets a request through only with a valid session token (JWT): the request's Session.SessionId,
    /// an "Authorization: Bearer" header, or the session the message handler set. The decoded
    /// session replaces the request's Session and becomes the ambient one. Without a token: 401
    /// (passes when isOptional); bad or expired token: 401; none of the roles: 403.
    /// </summary>
    public class AuthenticateUserAccountAttribute : RequestFilterAttribute
    {
        public AuthenticateUserAccountAttribute(bool isOptional = false, params UserAccountRole[] roles)
        {
            IsOptional = isOptional;
            Roles = roles ?? new UserAccountRole[0];
        }

        public bool IsOptional { get; }
        public UserAccountRole[] Roles { get; }
        /// <summary>No session claim records a second factor; the services only ever set this to false.</summary>
        public bool RequireMfaAuthentication { get; set; }
        /// <summary>A read-only token (handed out in mails) also counts as a User login.</summary>
        public bool AllowAccessByToken { get; set; }
        public bool RequireAdmin { get; set; }

        public override void Execute(IRequest req, IResponse res, object requestDto)
        {
            try
            {
                var header = req.Headers?["Authorization"];
                var bearer = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                    ? header.Substring(7).Trim()
                    : null;
                Authenticate(requestDto as IAuthenticatedRequest, bearer);
            }
            catch (UnauthorizedException ex)
            {
                res.StatusCode = 401;
                res.StatusDescription = ex.Message;
                res.EndRequest();
            }
            catch (AccessDeniedException ex)
            {
                res.StatusCode = 403;
                res.StatusDescription = ex.Message;
                res.EndRequest();
            }
        }

        /// <summary>The checked session (null for an optional request without token); throws UnauthorizedException / AccessDeniedException.</summary>
        public SessionData Authenticate(IAuthenticatedRequest request, string bearerToken = null)
        {
            var token = request?.Session?.SessionId;
            if (string.IsNullOrWhiteSpace(token))
                token = bearerToken;
            if (string.IsNullOrWhiteSpace(token) && AuthExtensions.TryGetSessionData(out var ambient))
                token = ambient.SessionId;
            if (string.IsNullOrWhiteSpace(token))
            {
                if (IsOptional)
                    return null;
                throw new UnauthorizedException("Authentication required.");
            }

            var session = JwtHelper.DecodeJwt(token);
            if (session == null)
                throw new UnauthorizedException("Invalid session.");
            if (session.ExpiresAt <= DateTime.Now)
                throw new UnauthorizedException(Localization.UserAccount.SessionExpired);
            if (RequireAdmin && !session.HasRole(UserAccountRole.Admin))
                throw new AccessDeniedException(Localization.UserAccount.InsufficientRights);
            if (Roles.Length > 0 && !Roles.Any(session.HasRole)
                && !(AllowAccessByToken && session.IsReadonlyUser() && Roles.Contains(UserAccountRole.User)))
                throw new AccessDeniedException(Localization.UserAccount.InsufficientRights);

            if (request != null)
                request.Session = session;
            AuthExtensions.SetSessionData(session);
            return session;
        }
    }
}
