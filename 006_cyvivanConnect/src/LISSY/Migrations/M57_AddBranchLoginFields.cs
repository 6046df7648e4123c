/*
 * Adds seven columns to the LOG table, each behind its own existence check so a partly migrated
 * database gets only the missing ones; rollback removes all seven at once.
 */
using System;
using FluentMigrator;
using FluentMigrator.Expressions;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Generators;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(57, "M57 AddBranchLoginFields")]
    public class M57_AddBranchLoginFields : Migration
    {
        public override void Up()
        {
            if (!Schema.Table("LOG").Column("WEB_ENABLED").Exists())
            {
                // The column is not nullable, so it needs a default: rows already in LOG receive
                // false (0) when the column is added.
                Alter.Table("LOG").AddColumn("WEB_ENABLED").AsBoolean().NotNullable().WithDefaultValue(0);
            }
            
            if (!Schema.Table("LOG").Column("WEB_PASSWORD").Exists())
            {
                // Capped at 64 characters and nullable, so rows already in LOG start with no value
                // here.
                Alter.Table("LOG").AddColumn("WEB_PASSWORD").AsString(64).Nullable();
            }
            
            if (!Schema.Table("LOG").Column("WEB_SALT").Exists())
            {
                Alter.Table("LOG").AddColumn("WEB_SALT").AsString(8).Nullable();
            }
            
            if (!Schema.Table("LOG").Column("WEB_CREATED_AT").Exists())
            {
                Alter.Table("LOG").AddColumn("WEB_CREATED_AT").AsDateTime().Nullable();
            }
            
            if (!Schema.Table("LOG").Column("WEB_SECRET").Exists())
            {
                Alter.Table("LOG").AddColumn("WEB_SECRET").AsString(50).Nullable();
            }
            
            if (!Schema.Table("LOG").Column("WEB_EXPIREDATE").Exists())
            {
                Alter.Table("LOG").AddColumn("WEB_EXPIREDATE").AsDateTime().Nullable();
            }
            
            if (!Schema.Table("LOG").Column("WEB_VERIFIED").Exists())
            {
                // Unlike WEB_ENABLED, this flag is nullable and has no default, so existing rows
                // hold null rather than false.
                Alter.Table("LOG").AddColumn("WEB_VERIFIED").AsBoolean().Nullable();
            }
        }

        public override void Down()
        {
            // Deletes all seven columns in a single expression, without the per-column existence
            // checks that Up uses.
            Delete.Column("WEB_ENABLED").Column("WEB_PASSWORD").Column("WEB_SALT").Column("WEB_CREATED_AT").Column("WEB_SECRET").Column("WEB_EXPIREDATE").Column("WEB_VERIFIED").FromTable("LOG");
        }
    }
}
