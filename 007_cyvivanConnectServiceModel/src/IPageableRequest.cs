/*
 * Gives a request optional page size and page number, both nullable ints.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IPageableRequest
{
    int? PageSize { get; set; }
    int? PageNumber { get; set; }
}
