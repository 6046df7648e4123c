/*
 * Registers migration 96; its schema changes are entirely those of the base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(96, "Add Tables for user options and psuh subscriptions")]
	public class M96_AddPushSubAndOptionEntities : M96_AddPushSubAndOptionEntitiesBase
	{ }
}
