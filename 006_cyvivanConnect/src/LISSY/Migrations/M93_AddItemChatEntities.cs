/*
 * Registers migration 93, reusing its base class's schema steps unchanged.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(93, "Add colum to control retrials for generic messages")]
    public class M93_AddItemChatEntities : M93_AddItemChatEntitiesBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public M93_AddItemChatEntities()
        { }
    }
}
