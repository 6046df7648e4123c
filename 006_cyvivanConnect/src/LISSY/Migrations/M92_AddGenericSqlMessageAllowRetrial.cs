/*
 * Registers migration 92 with the schema steps of its base class.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(92, "Add colum to control retrials for generic messages")]
    public class M92_AddGenericSqlMessageAllowRetrial : M92_AddGenericSqlMessageAllowRetrialBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public M92_AddGenericSqlMessageAllowRetrial()
        { }
    }
}
