/*
 * Plain enum; Empty, not None, is value 0 and the default.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum EmailMatchStrategyEnum {
        Empty,
        All,
        None,
        Properties,
        SameHouseAlwaysProperties
    }

}
