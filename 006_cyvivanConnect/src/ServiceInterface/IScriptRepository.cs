/*
 * Declares script storage: listing containers with an optional predicate, getting one by name with
 * a try pattern, saving with an update default, and deleting customized scripts by name.
 */
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IScriptRepository
    {

        List<ScriptContainer> GetAll(Func<Script, bool> predicate = null);
        bool TryGet(string name, out ScriptContainer container);
        void Save(Script script, DbChangeAction dbChangeAction = DbChangeAction.update);
        void DeleteCustomized(string name);
    }
}
