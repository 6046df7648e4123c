/*
 * Adds three lookup indexes: ITEM_ATTS by OrderDetailsId and by PersonId, and ITEM_ATT2REG by
 * AttendantId.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(58, "M58 AddWebLoginIndices")]
    public class M58_AddWebLoginIndices : Migration
    {
        public override void Up()
        {
            // Each create is skipped when an index of the same name already exists, so the step
            // can run on databases where some of these indexes were added earlier.
            if (!Schema.Table("ITEM_ATTS").Index("IX_ITEMATTS_ODID").Exists())
            {
                Create.Index("IX_ITEMATTS_ODID").OnTable("ITEM_ATTS").OnColumn("OrderDetailsId");
            }
            
            if (!Schema.Table("ITEM_ATTS").Index("IX_ITEMATTS_PERSONID").Exists())
            {
                Create.Index("IX_ITEMATTS_PERSONID").OnTable("ITEM_ATTS").OnColumn("PersonId");
            }
            
            if (!Schema.Table("ITEM_ATT2REG").Index("IX_ITEMATT2REG_ATTID").Exists())
            {
                Create.Index("IX_ITEMATT2REG_ATTID").OnTable("ITEM_ATT2REG").OnColumn("AttendantId");
            }
        }

        public override void Down()
        {
        }
    }
}
