// Stand-in for NVelocity's engine (NVelocity.App.VelocityEngine): evaluates a template string
// against a context with the Velocity subset in Template.cs.
using System.IO;
using NVelocity.Context;
using NVelocity.Runtime;

namespace NVelocity.App
{
    public class VelocityEngine
    {
        /// <summary>Nothing to set up: templates are parsed on each call.</summary>
        public void Init()
        {
        }

        /// <summary>
        /// Renders the template into the writer. A template that does not parse throws a
        /// FormatException naming logTag and the line; an exception from a called method is passed
        /// on as it is.
        /// </summary>
        public bool Evaluate(IContext context, TextWriter writer, string logTag, string inString)
        {
            var nodes = new TemplateParser(inString ?? string.Empty, logTag).Parse();
            new TemplateRenderer(context).Render(nodes, writer);
            return true;
        }
    }
}
