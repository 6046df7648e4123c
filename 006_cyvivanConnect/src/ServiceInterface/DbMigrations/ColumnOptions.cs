/*
 * Defines one column option, AutoIncrement, and silences obsolete-member warning 612 here.
 */
#pragma warning disable 612

namespace cyvivan.Connect.ServiceInterface.DbMigrations
{
    public enum ColumnOptions
    {
        AutoIncrement
    }
}
