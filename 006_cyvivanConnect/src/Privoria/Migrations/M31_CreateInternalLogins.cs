/*
 * Migration 31 creates the ITEM_LOGINS_INTERNAL table, with a unique login plus nullable lecturer
 * links, a verification flag, a token with expiry, and a password with salt. The table is declared
 * twice, once per database provider, because only SQL Server gets an identity id. Oracle gets a
 * separate ID_GEN sequence instead, and Down removes both.
 */
using System;
using FluentMigrator;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(31, "Create internal Logins table.")]
    public class M31_CreateInternalLogins : Migration
    {

        public override void Up()
        {
            // Identity makes SQL Server fill id on each insert.
            IfDatabase("sqlserver").Create.Table("ITEM_LOGINS_INTERNAL")
                .WithColumn("id").AsInt32().Identity().PrimaryKey().NotNullable()
                .WithColumn("login").AsString(254).Unique().NotNullable()
                .WithColumn("lecturer_id").AsInt32().Nullable()
                .WithColumn("lecturer_komm_id").AsInt64().Nullable()
                .WithColumn("verified").AsBoolean().Nullable()
                .WithColumn("token_expiredate").AsDateTime().Nullable()
                .WithColumn("token").AsString(50).Nullable()
                .WithColumn("password").AsString(500).Nullable()
                .WithColumn("salt").AsString(50).Nullable();
            // Same columns as above but without Identity, so Oracle rows need their id supplied by
            // the insert.
            IfDatabase("oracle").Create.Table("ITEM_LOGINS_INTERNAL")
                .WithColumn("id").AsInt32().PrimaryKey().NotNullable()
                .WithColumn("login").AsString(254).Unique().NotNullable()
                .WithColumn("lecturer_id").AsInt32().Nullable()
                .WithColumn("lecturer_komm_id").AsInt64().Nullable()
                .WithColumn("verified").AsBoolean().Nullable()
                .WithColumn("token_expiredate").AsDateTime().Nullable()
                .WithColumn("token").AsString(50).Nullable()
                .WithColumn("password").AsString(500).Nullable()
                .WithColumn("salt").AsString(50).Nullable();
            IfDatabase("oracle").Create.Sequence("ITEM_LOGINS_INTERNAL_ID_GEN");
        }

        public override void Down()
        {
            Delete.Table("ITEM_LOGINS_INTERNAL");
            // The sequence exists only on Oracle, so its removal is filtered by provider the same
            // way its creation was.
            IfDatabase("oracle").Delete.Sequence("ITEM_LOGINS_INTERNAL_ID_GEN");
        }
    }
}
