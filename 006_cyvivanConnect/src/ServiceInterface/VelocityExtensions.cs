using System.Collections.Generic;
using System.IO;
using NVelocity;
using NVelocity.App;

namespace cyvivan.Connect.ServiceInterface
{
    public static class VelocityExtensions
    {
        private static readonly VelocityEngine s_engine = CreateEngine();

        /// <summary>
        /// Renders the template as Velocity with each variable as $Name (e.g. #if($IsDiffExport) or
        /// $ExportTarget). A template without Velocity directives or known references comes back
        /// unchanged; an unknown $name stays as written.
        /// </summary>
        public static string EvalVelocity(this IDictionary<string, object> variables, string template)
        {
            if (string.IsNullOrEmpty(template)) return template;

            var context = new VelocityContext();
            if (variables != null)
            {
                foreach (var variable in variables)
                {
                    context.Put(variable.Key, variable.Value);
                }
            }

            using (var writer = new StringWriter())
            {
                s_engine.Evaluate(context, writer, nameof(EvalVelocity), template);
                return writer.ToString();
            }
        }

        private static VelocityEngine CreateEngine()
        {
            var engine = new VelocityEngine();
            engine.Init();
            return engine;
        }
    }
}
