/*
 * Registers migration 82; its schema steps are inherited unchanged from the base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(82, "Add source, messageId to feedback_resp")]
    public class M82_AddFeedbackSource : M82_AddFeedbackSourceBase
    {}
}
