/*
 * Registers migration 88 with FluentMigrator; all schema changes are inherited from its base
 * class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;


namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(88, "Add column channel to item_orders")]
    public class M88_AddOrderChannel : M88_AddOrderChannelBase
    {
    }
}
