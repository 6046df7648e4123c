using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// Attendance states: the code (ASTATUS) with its description, the stage it moves an attendance to (NEUN) and
    /// whether a present attendance may still be changed to it (AENDERT).
    /// </summary>
    public class AST
    {
        [PrimaryKey]
        public string ASTATUS { get; set; }
        public string BEZEICHNU { get; set; }
        public int? NEUN { get; set; }
        public int? AENDERT { get; set; }
    }
}
