/*
 * Maps a logged request to table ITEM_REQUESTLOGS with an auto-incremented key; Type, Request and
 * Response are complex values that OrmLite stores serialized.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface
{
    [Alias("ITEM_REQUESTLOGS")]
    public class RequestLog : IHasId<long>
    {
        [AutoIncrement]
        public long Id { get; set; }
        public DateTime? ProcessedAt { get; set; }
        public string SID { get; set; }
        public bool Error { get; set; }
        public Type Type { get; set; }
        public object Request { get; set; }
        public object Response { get; set; }
    }
}
