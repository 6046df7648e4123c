/*
 * Adds a nullable Unicode Referrer column of length 25 to ITEM_ORDERS at version 74; Down removes
 * it again.
 */
using FluentMigrator;
using System;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(74, "Add referrer field to order.")]
    public class M74_AddReferrer : Migration {
        public override void Up() {
            Alter.Table("ITEM_ORDERS").AddColumn("Referrer").AsString(25).Nullable();
        }

        public override void Down() {
            Delete.Column("Referrer").FromTable("ITEM_ORDERS");
        }
    }
}
