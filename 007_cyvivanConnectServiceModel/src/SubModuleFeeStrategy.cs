namespace cyvivan.Connect.ServiceModel;

/// <summary>
/// Explicit values keep stored numbers stable.
/// </summary>
public enum SubModuleFeeStrategy
{
    // MDU fees are totally separated from MAIN
    OwnFees = 0,

    // New Concept - MDU and MAIN fee must sum up to MAIN price
    SplitMain = 1,
}
