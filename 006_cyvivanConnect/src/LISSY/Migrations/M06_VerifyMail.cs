/*
 * Migration 6 adds a nullable boolean VerifiedMail column to WEB_LOGINS and drops it on rollback.
 */
using System;
using FluentMigrator;


namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(6, "Add Columns verifymail in Web_wbLogins.")]    
    public class M06_VerifyMail : Migration
        {
        public override void Up()
            {
            // The existence check lets Up run on a database where the column is already present.
            if (!this.Schema.Table("WEB_LOGINS").Column("VerifiedMail").Exists())
                Alter.Table("WEB_LOGINS")
                    .AddColumn("VerifiedMail").AsBoolean().Nullable();
            }

        public override void Down()
            {
            Delete.Column("VerifiedMail").FromTable("WEB_LOGINS");
            }
        }
    }
