/*
 * Tests JWT sessions and the filter that checks them. A token from JwtHelper decodes back into the
 * same session fields. An altered payload or another secret decodes to null.
 * AuthenticateUserAccountAttribute turns a request's token into status 200, 401 or 403.
 * JwtHelper.Secret is static, and xUnit builds a new instance per test, so the constructor resets
 * the secret that the first test changes.
 */
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.Host;
using Xunit;

namespace Backend.Tests.ServiceInterface
{
    public class AuthenticationTests
    {
        /// <summary>
        /// One fixed account id used as the subject of every token here.
        /// </summary>
        private static readonly GlobalId s_user = new GlobalId("7", GlobalId.PersonType, "42");

        public AuthenticationTests()
        {
            JwtHelper.Secret = "test-secret";
        }

        [Fact]
        public void SessionTokenRoundTripsAndRejectsTampering()
        {
            var token = JwtHelper.CreateUserSession(s_user, "7", DateTime.Now.AddHours(1),
                new SessionData { UserName = "anna", ClientId = "web", Scope = new List<string> { "portal" } }, UserAccountRole.UserReadonly);

            var session = JwtHelper.DecodeJwt(token);
            Assert.Equal(s_user, session.UserAccountId);
            Assert.Equal("anna", session.UserName);
            Assert.Equal("web", session.ClientId);
            Assert.Equal(new[] { "portal" }, session.Scope);
            Assert.Equal(UserAccountRole.UserReadonly, Assert.Single(session.Roles));
            // The raw token doubles as SessionId, which is how the filter tests hand tokens in.
            Assert.Equal(token, session.SessionId);
            Assert.True(session.IsReadonlyUser());

            var parts = token.Split('.');
            // Keeps header and signature but changes the last two characters of the payload.
            // Decoding must then return null rather than the altered session.
            var forged = parts[0] + "." + parts[1].Substring(0, parts[1].Length - 2) + "AA." + parts[2];
            Assert.Null(JwtHelper.DecodeJwt(forged));
            // The untouched token must also fail once the secret differs, so verification depends
            // on Secret.
            JwtHelper.Secret = "other-secret";
            Assert.Null(JwtHelper.DecodeJwt(token));
        }

        [Fact]
        public void FilterChecksTokenExpiryAndRoles()
        {
            var lecturer = JwtHelper.CreateLecturerSession(s_user, "7", DateTime.Now.AddHours(1), "doz", "web");
            var expired = JwtHelper.CreateLecturerSession(s_user, "7", DateTime.Now.AddMinutes(-1), "doz", "web");

            // the session that reaches the service is the decoded one, not what the client sent
            var request = new GetLecturerNotifications { Session = new SessionData { SessionId = lecturer, Roles = new List<UserAccountRole> { UserAccountRole.Admin } } };
            // Lecturer or Admin is allowed and the token holds Lecturer, so the result is 200. The
            // Admin role the client put into Roles is then replaced by the decoded Lecturer role,
            // as the next two lines check.
            Assert.Equal(200, Run(new AuthenticateUserAccountAttribute(false, UserAccountRole.Lecturer, UserAccountRole.Admin), request));
            Assert.Equal(UserAccountRole.Lecturer, Assert.Single(request.Session.Roles));
            Assert.False(request.HasRole(UserAccountRole.Admin));

            // A valid token whose role is not allowed, or a lecturer where RequireAdmin is set,
            // gives 403.
            Assert.Equal(403, Run(new AuthenticateUserAccountAttribute(false, UserAccountRole.Branch), Request(lecturer)));
            Assert.Equal(403, Run(new AuthenticateUserAccountAttribute(false) { RequireAdmin = true }, Request(lecturer)));
            // Expired, altered by an appended character, or missing tokens give 401.
            Assert.Equal(401, Run(new AuthenticateUserAccountAttribute(false, UserAccountRole.Lecturer), Request(expired)));
            Assert.Equal(401, Run(new AuthenticateUserAccountAttribute(false, UserAccountRole.Lecturer), Request(lecturer + "x")));
            Assert.Equal(401, Run(new AuthenticateUserAccountAttribute(false), Request(null)));
            // With true, a request carrying no token passes with 200.
            Assert.Equal(200, Run(new AuthenticateUserAccountAttribute(true), Request(null)));
            // With no session on the DTO, the filter takes the token from a Bearer Authorization
            // header.
            Assert.Equal(200, Run(new AuthenticateUserAccountAttribute(false, UserAccountRole.Lecturer), Request(null), "Bearer " + lecturer));
        }

        private static GetLecturerNotifications Request(string token) =>
            new GetLecturerNotifications { Session = token == null ? null : new SessionData { SessionId = token } };

        /// <summary>
        /// Runs the filter on an in-memory request and returns the status code it leaves.
        /// SetSessionData(null) clears any session data a previous Run stored, so cases do not leak
        /// into each other.
        /// </summary>
        private static int Run(AuthenticateUserAccountAttribute filter, object dto, string authorization = null)
        {
            AuthExtensions.SetSessionData(null);
            var req = new BasicRequest(dto);
            if (authorization != null)
                req.Headers["Authorization"] = authorization;
            filter.Execute(req, req.Response, dto);
            return req.Response.StatusCode;
        }
    }
}
