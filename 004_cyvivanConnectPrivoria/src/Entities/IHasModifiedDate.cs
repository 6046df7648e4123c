/*
 * Contract for a nullable edit timestamp and the name of the editor.
 */
using System;

namespace cyvivan.Connect.Privoria.Entities
{
    public interface IHasModifiedDate
    {
        DateTime? BEARBDATUM { get; set; }
        string BEARBEITER { get; set; }
    }
}
