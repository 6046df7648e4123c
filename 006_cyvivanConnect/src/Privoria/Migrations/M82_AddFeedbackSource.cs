/*
 * Registers migration 82 with FluentMigrator; its Up and Down steps come from the inherited base
 * class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;


namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(82, "Add source, messageId to feedback_resp")]
    public class M82_AddFeedbackSource : M82_AddFeedbackSourceBase
    {
    }
}
