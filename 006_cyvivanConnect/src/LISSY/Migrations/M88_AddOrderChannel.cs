/*
 * Applies the steps of M88_AddOrderChannelBase as migration version 88.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(88, "Add column channel to item_orders")]
    public class M88_AddOrderChannel : M88_AddOrderChannelBase { }
}
