using ServiceStack;
using ServiceStack.IO;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Cache entry for one script: its source text plus the compiled result, if it compiled.
    /// </summary>
    public class ScriptContainer : TemplateContainerBase
    {
        #region PROPERTIES

        public Script Script { get; set; }

        /// <summary>
        /// Compiled code file. Can be cast into the type defined by the script tag.
        /// </summary>
        public object CompiledObject { get; set; }

        #endregion PROPERTIES
    }
}
