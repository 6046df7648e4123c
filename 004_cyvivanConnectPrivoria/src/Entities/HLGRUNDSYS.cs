/*
 * Maps HLGRUNDSYS as string pairs keyed by feld, so each distinct feld value can appear in only
 * one row.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.DesignPatterns.Model;
using ServiceStack.FluentValidation;

namespace cyvivan.Connect.Privoria.Entities
{
    public class HLGRUNDSYS
    {
        [Required]
        [PrimaryKey]
        public string feld { get; set; }
        public string wert { get; set; }
    }
}
