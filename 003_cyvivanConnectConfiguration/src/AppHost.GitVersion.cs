/// <summary>
/// Compile-time constants that describe the build's source-control state and version: branch,
/// commit, tag and the count of commits since the base tag. SemVer Patch "3" equals BaseVersion
/// Patch "0" plus Commits "3". This matches Tag, which names three commits after BaseTag.
/// </summary>
internal class ThisAssembly
{
	public class Git
	{
		public const bool IsDirty = true;
		public const string IsDirtyString = "true";
		public const string RepositoryUrl = "ssh://scm.example/products/cyvivan.Connect.Webservice";
		public const string Branch = "tmp";
		public const string Commit = "ebe473c4f";
		public const string Sha = "ebe473c4f952c5f019a2e17aaa468a1bb4e5660e";
		public const string CommitDate = "2025-02-06T08:48:01+01:00";
		public const string Commits = "3";
		public const string Tag = "v3.8.0-3-gebe473c4f";
		public const string BaseTag = "v3.8.0";

		public class BaseVersion
		{
			public const string Major = "3";
			public const string Minor = "8";
			public const string Patch = "0";
		}

		public class SemVer
		{
			public const string Major = "3";
			public const string Minor = "8";
			public const string Patch = "3";
			public const string Label = "";
			public const string DashLabel = "";
			public const string Source = "Tag";
		}
	}
}
