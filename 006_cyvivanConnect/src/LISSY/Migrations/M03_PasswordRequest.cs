/*
 * Migration 3 adds a nullable 50-character secret column and a nullable date-time expiredate
 * column to WEB_LOGINS, skipping whichever one already exists.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(3, "Add Columns Secret and Expiredate in Web_Logins. Used to request a new password")]    
    public class M03_PasswordRequest : Migration
        {
        
        public override void Up()
            {
            // Each column is checked on its own, so a database that already has one of them still
            // gets the other.
            if (!this.Schema.Table("WEB_LOGINS").Column("secret").Exists())
                Alter.Table("WEB_LOGINS")
                    .AddColumn("secret").AsString(50).Nullable();
            if (!this.Schema.Table("WEB_LOGINS").Column("expiredate").Exists())
                Alter.Table("WEB_LOGINS")
                    .AddColumn("expiredate").AsDateTime().Nullable();
            }

        public override void Down()
            {
            Delete.Column("secret").Column("expiredate").FromTable("WEB_LOGINS");
            }
        }
    }
