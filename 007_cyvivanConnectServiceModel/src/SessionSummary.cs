namespace cyvivan.Connect.ServiceModel
{
	/// <summary>
	/// Helper, Factory for session summary
	/// </summary>
	public class SessionSummary :
		IClientInfos
	{
		#region IClientInfos Members

		public string ClientId { get; set; }

		#endregion

		/// <summary>
		/// Permissions for current session
		/// </summary>
		public System.Collections.Generic.List<string> Scope { get; set; }

		public string UserName { get; set; }

		public GlobalId? UserAccountId { get; set; }
	
		/// <summary>
		/// Helper, Factory for session summary
		/// </summary>
		public static SessionSummary From(SessionData sessionData)
		{
			// An empty UserAccountId becomes null, so callers test HasValue rather than IsEmpty.
			// Scope is the same list instance as in sessionData, not a copy. A null sessionData
			// throws.
			return new SessionSummary
			{
				ClientId = sessionData.ClientId,
				Scope = sessionData.Scope,
				UserAccountId = sessionData.UserAccountId.IsEmpty() ? (GlobalId?)null : sessionData.UserAccountId,
				UserName = sessionData.UserName
			};
		}
	}
}
