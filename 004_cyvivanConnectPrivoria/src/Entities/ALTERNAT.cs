/*
 * Plain data record with two string properties, a required integer ID and an optional integer lfd.
 */
namespace cyvivan.Connect.Privoria.Entities
{
    using ServiceStack;
    using ServiceStack.DataAnnotations;

    public class ALTERNAT
    {
        public string KNR { get; set; }

        public string ALTERNATIVKURS { get; set; }

        [RequiredAttribute]
        public int ID { get; set; }

        /// <summary>
        /// Nullable, so a row may leave it unset.
        /// </summary>
        public int? lfd { get; set; }
    }
}
