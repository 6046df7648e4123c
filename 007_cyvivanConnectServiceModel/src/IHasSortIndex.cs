/*
 * Gives an object a settable int position used for ordering it.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasSortIndex
{
    int SortIndex { get; set; }
}
