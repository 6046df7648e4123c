/*
 * Maps a row keyed by the string knr, so each knr appears at most once. Each row has a nullable
 * gewichtung and a von to bis date span.
 */
using System;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
	public class WEB_KURSHIGHLIGHTS
	{
		[Required]
		[PrimaryKey]
		public String knr { get; set; }
		public int? gewichtung { get; set; }
		public DateTime? von { get; set; }
		public DateTime? bis { get; set; }
	}
}
