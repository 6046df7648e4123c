/*
 * Registers migration 87 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;


namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(87, "Add index to ITEM_FEEDBACK_QNS, ITEM_FEEDBACK_QN_OPTIONS")]
    public class M87_AddFeedbackIndices : M87_AddFeedbackIndicesBase
    {
    }
}
