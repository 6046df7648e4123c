/*
 * Maps a small table keyed by an Id that, on Oracle, the database fills from the SEQ_AUTO_NEWSL_FB
 * sequence. The other columns are the strings Nr, Typ and Kennz plus edit stamps.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	public class NEWSL_FB: IHasModifiedDate
	{
		[AutoIncrement]
		[PrimaryKey]
		[Sequence("SEQ_AUTO_NEWSL_FB")]
		public int Id { get; set; }
		public String Nr { get; set; }
		public String Typ { get; set; }
		public String Kennz { get; set; }
		public DateTime? BEARBDATUM { get; set; }
		public String BEARBEITER { get; set; }
	}
}
