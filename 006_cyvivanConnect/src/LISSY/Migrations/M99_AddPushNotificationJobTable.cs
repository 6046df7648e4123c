/*
 * Registers migration 99, whose schema changes come entirely from its base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(99, "Add Table to send push notification asynchronously")]
	public class M99_AddPushNotificationJobTable : M99_AddPushNotificationJobTableBase
	{ }
}
