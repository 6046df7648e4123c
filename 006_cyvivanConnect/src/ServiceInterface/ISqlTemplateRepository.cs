/*
 * Holds SQL commands by statement group and name for a target system and dialect, and declares a
 * SqlTemplatesLoaded event. Variables come from a group that defaults to "Variables", and the
 * query list can be narrowed with a predicate. Single lookups and deletions of customized queries
 * default to the Query command type, while saves default to the update change action.
 */
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Responsible for CRUD operations on sql templates
    /// </summary>
    public interface ISqlTemplateRepository
    {
        event EventHandler SqlTemplatesLoaded;
        TargetSystemEnum TargetSystem { get; }
        DbTypeEnum SqlDialect { get; }
        void Reset();
        Dictionary<string, object> GetVariables(string statementGroup = "Variables");
        List<SqlCommand> GetAllQueries(string statementGroup, Func<SqlCommand, bool> predicate = null);
        /// <summary>
        /// Takes the group, the name and the command type, so the same name can exist under
        /// different command types.
        /// </summary>
        SqlCommand GetQuery(string statementGroup, string statementName, SqlCommandType queryType = SqlCommandType.Query);
        void SetCommand(SqlCommand sqlCommand, DbChangeAction dbChangeAction = DbChangeAction.update);
        void DeleteCustomizedQuery(string statementGroup, string statementName, SqlCommandType queryType = SqlCommandType.Query);
    }
}
