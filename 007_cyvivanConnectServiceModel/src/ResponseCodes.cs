/*
 * Holds HTTP-style status codes as strings for use in responses.
 */
namespace cyvivan.Connect.ServiceModel
{
    public class ResponseCodes
    {
        public const string OK = "200";
        public const string AUTHENTIFICATION_ERROR = "403";
        public const string PROCESSING_ERROR = "500";
    }
}
