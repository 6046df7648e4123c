/*
 * Registers migration 97, taking all schema steps from its base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(97, "Add usage columns to push subscription")]
	public class M97_AddUsageColumnsPushSub : M97_AddUsageColumnsPushSubBase
	{ }
}
