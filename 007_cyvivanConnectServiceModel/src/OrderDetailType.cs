/*
 * Order line types encoded as bit patterns, so code can test a value with masks. Bit 0 is set in
 * every member except Unknown, Product, Option, Invoice and CreditNote. Related types share bits:
 * Cards is 17, and mvhsCard (49) and SeniorCard (81) each contain all of its bits, so a check
 * (type & Cards) == Cards matches all three. The enum has no Flags attribute, so the patterns are
 * kept by hand.
 */
using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

[DataContract]
public enum OrderDetailType
{
    [EnumMember]
    Unknown = 0,

    [EnumMember]
    Course = 1, // 0000 0001

    [EnumMember]
    Travel = 3, // 0000 0011

    [EnumMember]
    Request = 5, // 0000 0101

    [EnumMember]
    Product = 8, // 0000 1000

    [EnumMember]
    Cards = 17, // 0001 0001

    [EnumMember]
    mvhsCard = 49, // 0011 0001

    [EnumMember]
    SeniorCard = 81, // 0101 0001

    [EnumMember]
    Coupon = 257,

    /// <summary>
    /// CouponVariable is 512 + 256 + 1 and CouponFixed 1024 + 256 + 1, so both keep every bit of
    /// Coupon (257); CourseSeriesSet and CourseSeriesSingle likewise keep every bit of CourseSeries
    /// (4097).
    /// </summary>
    [EnumMember]
    CouponVariable = 769,

    [EnumMember]
    CouponFixed = 1281,

    [EnumMember]
    CourseSeries = 4097,

    [EnumMember]
    CourseSeriesSet = 12289,

    [EnumMember]
    CourseSeriesSingle = 20481,

    /// <summary>
    /// Each type below has a bit of its own, plus bit 0 where it is a course or coupon line.
    /// </summary>
    [EnumMember]
    CouponRedemption = 2049, // 2^11 + 1

    [EnumMember]
    UnitCourse = 32769, // 2^15 + 1

    [EnumMember]
    CourseSet = 65537, // 2^16 + 1

    [EnumMember]
    CourseMix = 131073, // 2^17 + 1

    [EnumMember]
    MainModule = 262145, // 2^18 + 1

    [EnumMember]
    PackageMainModule = 524289, // 2^19 + 1

    [EnumMember]
    Module = 1048577, // 2^20 + 1

    [EnumMember]
    ModuleRepeat = 2097153, // 2^21 + 1

    [EnumMember]
    CourseSubscription = 4194305, // 2^22 + 1

    [EnumMember]
    CombinedOrder = 8388609, // 2^23 + 1

    [EnumMember]
    ExternalOrder = 16777217, // 2^24 + 1

    /// <summary>
    /// Option (128), like Product (8), has no bit 0, so a test on bit 0 misses it.
    /// </summary>
    [EnumMember]
    Option = 128, // 2^7

    /// <summary>
    /// Invoice and CreditNote are single bits with no bit 0 set.
    /// </summary>
    [EnumMember]
    Invoice = 33554432, // 2^25

    [EnumMember]
    CreditNote = 67108864, // 2^26

    [EnumMember]
    Publication = 134217729 // 2^27 + 1
}
