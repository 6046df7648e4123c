/*
 * Registers migration 106, whose schema steps come entirely from the shared base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(106, "Add COlumn Confirmed_by to ITEM_CONFIRMATIONS")]
    public class Mi106_AddColumnToConfirmations : Mi106_AddColumnToConfirmationsBase
    {} // Mi106_AddColumnToConfirmations
}
