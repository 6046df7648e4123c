using System.Runtime.Serialization;
namespace cyvivan.Connect.ServiceModel;

/// <summary>
/// Bit-coded: every type except Unknown and Product has bit 0 set, so value &amp; 1 is nonzero.
/// </summary>
[DataContract]
public enum OrderDetailType
{
    [EnumMember]
    Unknown = 0,

    [EnumMember]
    Course = 1, // 0000 0001

    /// <summary>
    /// Travel = 1 + 2, a course with an extra bit.
    /// </summary>
    [EnumMember]
    Travel = 3, // 0000 0011

    [EnumMember]
    Request = 5, // 0000 0101

    [EnumMember]
    Product = 8, // 0000 1000

    /// <summary>
    /// Cards = 16 + 1; the card subtypes below add further bits on top of 17.
    /// </summary>
    [EnumMember]
    Cards = 17, // 0001 0001

    [EnumMember]
    mvhsCard = 49, // 0011 0001

    [EnumMember]
    SeniorCard = 81, // 0101 0001

    /// <summary>
    /// Coupon = 256 + 1; variable adds 512 (769), fixed adds 1024 (1281).
    /// </summary>
    [EnumMember]
    Coupon = 257,

    [EnumMember]
    CouponVariable = 769,

    [EnumMember]
    CouponFixed = 1281,

    /// <summary>
    /// Course series = 4096 + 1; set adds 8192 (12289), single adds 16384 (20481).
    /// </summary>
    [EnumMember]
    CourseSeries = 4097,

    [EnumMember]
    CourseSeriesSet = 12289,

    [EnumMember]
    CourseSeriesSingle = 20481
}
