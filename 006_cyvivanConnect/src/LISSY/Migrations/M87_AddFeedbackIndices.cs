/*
 * Applies the steps of M87_AddFeedbackIndicesBase as migration version 87 without changes.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(87, "Add index to ITEM_FEEDBACK_QNS, ITEM_FEEDBACK_QN_OPTIONS")]
    public class M87_AddFeedbackIndices : M87_AddFeedbackIndicesBase { }
}
