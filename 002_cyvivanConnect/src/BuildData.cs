namespace cyvivan.Connect
{
    /// <summary>
    /// The build's git facts, as ThisAssembly.Git holds them in the other programs.
    /// </summary>
    internal static class BuildData
    {
        public const string GitCommitHash = "ebe473c4f";
        public const string GitTag = "v3.8.0-3-gebe473c4f";
    }
}
