/*
 * Registers migration 90; all schema changes are inherited from its base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(90, "Add promotion tables")]
    public class M90_AddPromotions : M90_AddPromotionsBase
    {
    }
}
