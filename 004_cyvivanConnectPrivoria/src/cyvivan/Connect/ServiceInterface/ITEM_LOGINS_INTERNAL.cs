/*
 * OrmLite row for a login. It has an auto-increment Id, optional links to a lecturer and a
 * lecturer communication entry, a verification flag, a token with an expiry date, a password with
 * salt, and an optional branch. Alias attributes map properties to snake_case column names.
 */
using System;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceInterface
{
	public class ITEM_LOGINS_INTERNAL : IHasId<int>
	{
		[AutoIncrement]
		public int Id { get; set; }
		public string Login { get; set; }

		[Alias("lecturer_id")]
		public int? LecturerId { get; set; }

		[Alias("lecturer_komm_id")]
		public long? LecturerKommmId { get; set; }
		public bool? Verified { get; set; }

		[Alias("token_expiredate")]
		public DateTime? TokenExpired { get; set; }
		public string Token { get; set; }
		public string Password { get; set; }
		public string Salt { get; set; }

		[Alias("branch_id")]
		public int? BranchId { get; set; }
	}
}
