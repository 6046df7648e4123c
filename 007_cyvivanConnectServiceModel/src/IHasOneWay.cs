/*
 * Exposes a read-only OneWay flag for whichever type implements it.
 */
namespace cyvivan.Connect.ServiceModel
{
    public interface IHasOneWay
    {
        bool OneWay { get; }
    }

}
