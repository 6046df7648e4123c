/*
 * Login record keyed by a long Id through IHasId, linked to a user account by GlobalId; it holds
 * name, email, password hash with salt, a secret with optional expiry, roles and activity flags.
 */
using System;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    public class WebLogin : IHasId<long>
    {
        public long Id { get; set; }
        public GlobalId UserAccountId { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }

        public string PasswordHash { get; set; }

        public string Salt { get; set; }

        public string Secret { get; set; }

        public DateTime? SecretExpireDate { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from false.
        /// </summary>
        public bool? MailVerified { get; set; }

        /// <summary>
        /// Lecturer, employee...
        /// Login can be restricted for certain roles.
        /// </summary>
        public List<UserAccountRole> Roles { get; set; }

        public DateTime? LastLoginAt { get; set; }
        public bool Inactive { get; set; }
    }
}
