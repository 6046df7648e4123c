using System;
using System.CodeDom.Compiler;
using System.Linq;
using Microsoft.CSharp;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Customer scripts (C# source in the script templates, e.g. 01-CoursePre, 02-CoursePost,
    /// 04-SettingsPost, 05-CancellationTerms) compiled at run time, and the hooks they implement.
    /// </summary>
    public static class ScriptHelper
    {
        public interface ICustomCourseProcessor
        {
            void ProcessCourse(CourseDetails course);
        }

        public interface ICustomCancellationTermsProcessor
        {
            /// <summary>flag: Privoria passes whether other users booked together, LISSY whether it is a waiting list entry.</summary>
            void ProcessOrderDetail(InternalOrder order, InternalOrderDetail orderDetail, bool flag);
        }

        public interface ICustomSettingsPostProcessor
        {
            void PostProcessSettings(Settings settings, Institution institution);
        }

        /// <summary>
        /// Compiles the script (against the framework, ServiceStack and this service's assemblies)
        /// and returns an instance of the public class it defines, preferring one that implements a
        /// hook. Throws with the compiler's messages when the script does not compile.
        /// </summary>
        public static object CreateCustomCodeProcessor(string name, string content)
        {
            var parameters = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false };
            parameters.ReferencedAssemblies.AddRange(new[]
            {
                "System.dll", "System.Core.dll", "System.Xml.dll", "System.Xml.Linq.dll",
                typeof(ScriptHelper).Assembly.Location,
                typeof(Settings).Assembly.Location,
                typeof(ServiceStack.Text.JsonSerializer).Assembly.Location,
                typeof(ServiceStack.Service).Assembly.Location,
            });
            using (var provider = new CSharpCodeProvider())
            {
                var result = provider.CompileAssemblyFromSource(parameters, content);
                var errors = result.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                if (errors.Count > 0)
                    throw new InvalidOperationException($"Script '{name}' does not compile: " +
                                                        string.Join(Environment.NewLine, errors.Select(e => $"({e.Line},{e.Column}) {e.ErrorNumber}: {e.ErrorText}")));
                var types = result.CompiledAssembly.GetExportedTypes()
                    .Where(t => t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    .OrderByDescending(t => typeof(ICustomCourseProcessor).IsAssignableFrom(t)
                                            || typeof(ICustomCancellationTermsProcessor).IsAssignableFrom(t)
                                            || typeof(ICustomSettingsPostProcessor).IsAssignableFrom(t))
                    .ToList();
                if (types.Count == 0)
                    throw new InvalidOperationException($"Script '{name}' defines no public class.");
                return Activator.CreateInstance(types[0]);
            }
        }
    }
}
