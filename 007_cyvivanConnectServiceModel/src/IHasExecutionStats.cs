/*
 * Attaches a settable QueryExecutionStats object to whichever type implements it.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasExecutionStats
{
    QueryExecutionStats ExecutionStats { get; set; }
}
