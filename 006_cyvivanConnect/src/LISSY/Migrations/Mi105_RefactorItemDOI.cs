/*
 * Registers migration 105; the schema changes are inherited unchanged from the base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(105, "Rename ITEM_DOI to ITEM_CONFIRMATIONS and add some columns")]
    public class Mi105_RefactorItemDOI : Mi105_RefactorItemDOIBase
    {} // Mi105_RefactorItemDOI
}
