/*
 * Declares the database rows for item chat (posts, channels and channel members), each exposing an
 * Id through IHasId and columns named like the table's own. Each row has a MapToDto method that
 * copies its columns into the matching ServiceModel DTO. For posts, the caller's vendor id is
 * needed to build the author's GlobalId. Channel member ids come from a database sequence, while
 * post and channel ids are strings set before insert.
 */
#pragma warning disable CS1591
#pragma warning disable CS0105

using System.Runtime.Serialization;
using System;

using cyvivan.Connect.ServiceModel;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface;

[DataContract]
public class ITEM_CHAT_POSTS
    : IHasId<string>
{
    public const string TABLE_NAME = "ITEM_CHAT_POSTS";

    [Alias("ID")]
    [PrimaryKey]
    public string Id { get; set; } = default!;
    public DateTime? CREATED_AT { get; set; }
    public DateTime? UPDATE_AT { get; set; }
    public DateTime? DELETE_AT { get; set; }
    public string? USER_ID { get; set; }
    public string? USER_TYPE { get; set; }
    public string? CHANNEL_ID { get; set; }
    public string? ROOT_ID { get; set; }
    public string? PARENT_ID { get; set; }
    public string? MESSAGE { get; set; }
    public string? TYPE { get; set; }
    public bool? NOTIFY_BY_MAIL { get; set; }

    /// <summary>
    /// The author is not copied as a plain string: vendorId from the caller is combined with
    /// USER_TYPE and USER_ID into a GlobalId, so the same row yields a different id per vendor. The
    /// other columns are copied one to one, nulls included.
    /// </summary>
    public Post MapToDto(string vendorId) => new()
    {
        Id = Id,
        CreatedAt = CREATED_AT,
        UpdateAt = UPDATE_AT,
        DeleteAt = DELETE_AT,
        UserId = new GlobalId(vendorId, USER_TYPE, USER_ID),
        ChannelId = CHANNEL_ID,
        RootId = ROOT_ID,
        ParentId = PARENT_ID,
        Message = MESSAGE,
        Type = TYPE,
        NotifyByMail = NOTIFY_BY_MAIL,
    };
}

public class ITEM_CHAT_CHANNELS
    : IHasId<string>
{
    public const string TABLE_NAME = "ITEM_CHAT_CHANNELS";

    [Alias("ID")]
    [PrimaryKey]
    public string Id { get; set; } = default!;
    public DateTime? CREATED_AT { get; set; }
    public DateTime? UPDATE_AT { get; set; }
    public DateTime? DELETE_AT { get; set; }
    public string? TYPE { get; set; }
    public string? NAME { get; set; }
    public string? TOPIC { get; set; }
    public string? TOPIC_ID { get; set; }
    public string? TOPIC_TYPE { get; set; }
    public DateTime? LAST_POST_AT { get; set; }
    public int? TOTAL_MSG_COUNT { get; set; }

    /// <summary>
    /// TOPIC_ID and TOPIC_TYPE stay on the row and are not carried into the Channel DTO.
    /// </summary>
    public Channel MapToDto() => new()
    {
        Id = Id,
        CreatedAt = CREATED_AT,
        UpdateAt = UPDATE_AT,
        DeleteAt = DELETE_AT,
        Type = TYPE,
        Name = NAME,
        Topic = TOPIC,
        LastPostAt = LAST_POST_AT,
        TotalMsgCount = TOTAL_MSG_COUNT,
    };
}

[DataContract]
[Alias("ITEM_CHAT_CHANNEL_MEMBERS")]
public class ITEM_CHAT_CHANNEL_MEMBERS
    : IHasId<long>
{
    /// <summary>
    /// Repeats the literal in the Sequence attribute on Id, so the two must change together.
    /// </summary>
    public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_CHAT_C_M_ID_GEN";

    public const string TABLE_NAME = "ITEM_CHAT_CHANNEL_MEMBERS";
    /// <summary>
    /// The database fills Id from the sequence on insert, so new member rows need not set it.
    /// </summary>
    [AutoIncrement]
    [Alias("ID")]
    [Sequence("ITEM_CHAT_C_M_ID_GEN")]
    public long Id { get; set; }
    public string? CHANNEL_ID { get; set; }
    public string? USER_ID { get; set; }
    public string? USER_TYPE { get; set; }
    public string? ROLES { get; set; }
    public int? MSG_COUNT { get; set; }
    public string? NOTIFY_PROPS { get; set; }
    public DateTime? LAST_VIEWED_AT { get; set; }
    public DateTime? LAST_UPDATE_AT { get; set; }

    public ChannelMember MapToDto() => new()
    {
        Id = Id,
        ChannelId = CHANNEL_ID,
        UserId = USER_ID,
        UserType = USER_TYPE,
        Roles = ROLES,
        MsgCount = MSG_COUNT,
        NotifyProps = NOTIFY_PROPS,
        LastViewedAt = LAST_VIEWED_AT,
        LastUpdateAt = LAST_UPDATE_AT,
    };
}
