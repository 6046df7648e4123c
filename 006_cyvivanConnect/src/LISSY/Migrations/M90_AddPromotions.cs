/*
 * Applies the steps of M90_AddPromotionsBase as migration version 90.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(90, "Add promotion tables")]
    public class M90_AddPromotions : M90_AddPromotionsBase { }
}
