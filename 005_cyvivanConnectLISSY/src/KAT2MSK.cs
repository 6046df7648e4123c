/*
 * Maps rows of a dbo-schema table that pair a KAT_ID with an MSK_ID.
 */
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.LISSY
{
  [Schema("dbo")]
  public class KAT2MSK
  {
    public int KAT_ID { get; set; }
    public int MSK_ID { get; set; }
  }
}
