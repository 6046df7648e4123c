using System;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// One persisted entry of the service state per export target (table of migrations M40/M42).
    /// </summary>
    [Alias(TABLE_NAME)]
    public class ItemStates : IHasId<int>
    {
        public const string TABLE_NAME = "ITEM_STATES";

        [AutoIncrement]
        [Alias("id")]
        public int Id { get; set; }

        [Alias("export_target")]
        public int ExportTarget { get; set; }

        [Alias("last_modified_at")]
        public DateTime Timestamp { get; set; }

        [Alias("key")]
        public string Key { get; set; }

        [Alias("value")]
        public string Value { get; set; }
    }
}
