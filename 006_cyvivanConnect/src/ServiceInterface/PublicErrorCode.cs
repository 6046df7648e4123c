namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>Error codes (by name) of errors that callers of the web service may act on.</summary>
    public enum PublicErrorCode
    {
        NotFound,
        Timeout,
    }
}
