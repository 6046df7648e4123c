/*
 * Registers migration 95; the base class supplies every schema step.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(95, "Add colum to chat posts for mail notification")]
    public class M95_AddChatNotifyByMail : M95_AddChatNotifyByMailBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public M95_AddChatNotifyByMail()
        { }
    }
}
