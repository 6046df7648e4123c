/*
 * Maps a row pairing a KNR with a STICHWORT and INFO text. ID is a required primary key that the
 * caller supplies, with no sequence or auto-increment.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	public class STICHWOR: IHasModifiedDate
	{
		[Required]
		[PrimaryKey]
		public int ID { get; set; }
		public String KNR { get; set; }
		public String STICHWORT { get; set; }
		public String INFO { get; set; }
		public String BEARBEITER { get; set; }
		public DateTime? BEARBDATUM { get; set; }
	}
}
