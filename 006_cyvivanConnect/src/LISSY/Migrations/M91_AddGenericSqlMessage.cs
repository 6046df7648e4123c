/*
 * Applies the steps of M91_AddGenericSqlMessageBase as migration version 91.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations {
    [Migration(91, "Add table for generic messages")]
    public class M91_AddGenericSqlMessage : M91_AddGenericSqlMessageBase { }
}
