/*
 * Applies the steps of M89_AddDiscountSourceBase as migration version 89.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(89, "Add column discount source to ITEM_ATTS")]
    public class M89_AddDiscountSource : M89_AddDiscountSourceBase { }
}
