/*
 * Maps the feedback tables to OrmLite classes: questionnaires, their questions and options,
 * responses and the values of each response. Each class binds to its table by Alias and takes its
 * Id from an auto-increment column that uses the named sequence on Oracle. The linking columns
 * such as QN_SET_ID, QUESTION_ID, RESPONSE_ID and OPTION_ID are plain values with no reference
 * attribute, so nothing here checks that the row they name exists.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface.Feedback;

[Alias("ITEM_FEEDBACK_QNS")]
public class FEEDBACK_QUESTION : IHasId<long>
{
	/// <summary>
	/// Repeats the Alias text as a separate literal, so both must change together; the same holds
	/// in every class below.
	/// </summary>
	public const string TABLE_NAME = "ITEM_FEEDBACK_QNS";

	public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_FB_QNS_ID_GEN";

	/// <summary>
	/// Id is generated by the database: AutoIncrement marks the column as generated, and Sequence
	/// names the Oracle sequence that feeds it.
	/// </summary>
	[AutoIncrement]
	[Alias("ID")]
	[Sequence(ORACLE_PK_SEQUENCE_NAME)]
	public long Id { get; set; }

	public string EXTERNAL_ID { get; set; }

	public long QN_SET_ID { get; set; }

	public int? POSITION { get; set; }

	public string NAME { get; set; }

	public string TYPE { get; set; }

	public DateTime? CREATED { get; set; }

	public DateTime? MODIFIED { get; set; }
}

[Alias("ITEM_FEEDBACK_QN_SETS")]
public class FEEDBACK_QUESTIONNAIRE : IHasId<long>
{
	public const string TABLE_NAME = "ITEM_FEEDBACK_QN_SETS";

	public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_FB_QNSETS_ID_GEN";

	[AutoIncrement]
	[Alias("ID")]
	[Sequence(ORACLE_PK_SEQUENCE_NAME)]
	public long Id { get; set; }

	public string EXTERNAL_ID { get; set; }

	public string NAME { get; set; }

	public string DESCRIPTION { get; set; }

	public DateTime? CREATED { get; set; }

	public DateTime? MODIFIED { get; set; }
}

[Alias("ITEM_FEEDBACK_QN_OPTIONS")]
public class FEEDBACK_QUESTION_OPTION : IHasId<long>
{
	public const string TABLE_NAME = "ITEM_FEEDBACK_QN_OPTIONS";

	public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_FB_QNOPTS_ID_GEN";

	[AutoIncrement]
	[Alias("ID")]
	[Sequence(ORACLE_PK_SEQUENCE_NAME)]
	public long Id { get; set; }

	public long QUESTION_ID { get; set; }

	public string VALUE { get; set; }

	public string DESCRIPTION { get; set; }

	public DateTime? CREATED { get; set; }

	public DateTime? MODIFIED { get; set; }
}

[Alias("ITEM_FEEDBACK_RESPS")]
public class FEEDBACK_RESP : IHasId<long>
{
	public const string TABLE_NAME = "ITEM_FEEDBACK_RESPS";

	public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_FEEDBACK_ID_GEN";

	[AutoIncrement]
	[Alias("ID")]
	[Sequence(ORACLE_PK_SEQUENCE_NAME)]
	public long Id { get; set; }

	public string EXTERNAL_ID { get; set; }

	public string TARGET_ID { get; set; }

	public string SENDER_ID { get; set; }

	public long QN_SET_ID { get; set; }

	/// <summary>
	/// Nullable, so a response row may exist without a message id.
	/// </summary>
	public long? MESSAGE_ID { get; set; }

	public string SOURCE { get; set; }

	public DateTime? CREATED { get; set; }

	public DateTime? MODIFIED { get; set; }
}

[Alias("ITEM_FEEDBACK_RESP_VALUES")]
public class FEEDBACK_RESP_VALUES : IHasId<long>
{
	public const string TABLE_NAME = "ITEM_FEEDBACK_RESP_VALUES";

	public const string ORACLE_PK_SEQUENCE_NAME = "ITEM_FB_RSPVAL_ID_GEN";

	[AutoIncrement]
	[Alias("ID")]
	[Sequence(ORACLE_PK_SEQUENCE_NAME)]
	public long Id { get; set; }

	public string EXTERNAL_ID { get; set; }

	public long QUESTION_ID { get; set; }

	public long RESPONSE_ID { get; set; }

	/// <summary>
	/// OPTION_ID is nullable, while QUESTION_ID and RESPONSE_ID are required.
	/// </summary>
	public long? OPTION_ID { get; set; }

	public string VALUE { get; set; }

	public DateTime? CREATED { get; set; }

	public DateTime? MODIFIED { get; set; }
}
