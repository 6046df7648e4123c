using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Links an attendant (ITEM_ATTS) to one registration of the course database (table of
    /// migration M19).
    /// </summary>
    [Alias(TABLE_NAME)]
    public class InternalRegistration : IHasId<long>
    {
        public const string TABLE_NAME = "ITEM_ATT2REG";

        [AutoIncrement]
        public long Id { get; set; }

        [References(typeof(InternalAttendant))]
        public long AttendantId { get; set; }

        public long InternalId { get; set; }
    }
}
