/*
 * Adds one single-column ascending index to each of three feedback tables: QN_SET_ID on
 * ITEM_FEEDBACK_QNS, QUESTION_ID on ITEM_FEEDBACK_QN_OPTIONS and RESPONSE_ID on
 * ITEM_FEEDBACK_RESP_VALUES. Up and Down handle each index on its own, behind its own existence
 * check, so a run where only some indexes are present creates or drops just the rest.
 */
using FluentMigrator;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class M87_AddFeedbackIndicesBase : Migration
    {
        /// <summary>
        /// Each constant names the index on one table, and both directions use that same name for
        /// the existence check and for the create or delete.
        /// </summary>
        private const string IndexName = "IX_ITEM_FBQNS_QNSETID";
        private const string IndexName2 = "IX_ITEM_FBQNO_QUESTIONID";
        private const string IndexName3 = "IX_ITEM_FB_RSPVAL_RESPONSE_ID";

        public override void Up()
        {
            if (!Schema.Table("ITEM_FEEDBACK_QNS").Index(IndexName).Exists())
            {
                Create.Index(IndexName)
                    .OnTable("ITEM_FEEDBACK_QNS")
                    .OnColumn("QN_SET_ID")
                    .Ascending();
            }

            if (!Schema.Table("ITEM_FEEDBACK_QN_OPTIONS").Index(IndexName2).Exists())
            {
                Create.Index(IndexName2)
                    .OnTable("ITEM_FEEDBACK_QN_OPTIONS")
                    .OnColumn("QUESTION_ID")
                    .Ascending();
            }

            if (!Schema.Table("ITEM_FEEDBACK_RESP_VALUES").Index(IndexName3).Exists())
            {
                Create.Index(IndexName3)
                    .OnTable("ITEM_FEEDBACK_RESP_VALUES")
                    .OnColumn("RESPONSE_ID")
                    .Ascending();
            }
        }

        public override void Down()
        {
            // Deleting an index takes its table as well as its name, the same table that Up
            // created it on.
            if (Schema.Table("ITEM_FEEDBACK_QNS").Index(IndexName).Exists())
            {
                Delete.Index(IndexName)
                    .OnTable("ITEM_FEEDBACK_QNS");
            }

            if (Schema.Table("ITEM_FEEDBACK_QN_OPTIONS").Index(IndexName2).Exists())
            {
                Delete.Index(IndexName2)
                    .OnTable("ITEM_FEEDBACK_QN_OPTIONS");
            }

            if (Schema.Table("ITEM_FEEDBACK_RESP_VALUES").Index(IndexName3).Exists())
            {
                Delete.Index(IndexName3)
                    .OnTable("ITEM_FEEDBACK_RESP_VALUES");
            }
        }
    }
}
