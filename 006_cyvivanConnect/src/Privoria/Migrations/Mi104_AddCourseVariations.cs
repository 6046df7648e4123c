/*
 * Registers migration 104 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using cyvivan.Connect.Migrations.Shared;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(104, "Adds variations to ITEM_ATTENDANT")]
    public class Mi104_AddCourseVariations : Mi104_AddCourseVariationsBase
    {
    }
}
