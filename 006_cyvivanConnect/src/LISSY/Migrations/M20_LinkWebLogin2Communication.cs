/*
 * Defines migration 20 with empty Up and Down, so applying or rolling it back only records or
 * removes the version number.
 */
using FluentMigrator;
using FluentMigrator.Expressions;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(20, "Create communication records for existing web login records.")]
    public class M20_LinkWebLogin2Communication : Migration
    {

        public override void Up()
        {


        }

        public override void Down()
        {
        }
    }
}
