/*
 * Adds an optional Debug flag to a request, nullable so it may stay unset.
 */
namespace cyvivan.Connect.ServiceModel
{
    public interface IRequestExecutionStats
    {
        bool? Debug { get; set; }
    }
}
