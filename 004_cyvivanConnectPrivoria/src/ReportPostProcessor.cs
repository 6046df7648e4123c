/*
 * Holds the dependencies for report post-processing that the plugin registers as
 * IReportPostProcessor, all received through the constructor. It also fixes a documents base
 * directory from the lecturer-account options at construction time.
 */
using System.Linq.Expressions;
using Funq;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class ReportPostProcessor : IReportPostProcessor
    {
        /// <summary>
        /// All fields are readonly and assigned once in the constructor.
        /// </summary>
        private readonly IConfigurationManager _configurationManager;
        private readonly cyvivanConnectState _state;
        private readonly GlobalInfos _globalInfos;
        private readonly IPathProvider _pathProvider;
        private readonly string _baseDir;

        public ReportPostProcessor(IConfigurationManager configurationManager,
                                   cyvivanConnectState state,
                                   IPathProvider pathProvider,
                                   GlobalInfos globalInfos)
        {
            _configurationManager = configurationManager;
            _state = state;
            _pathProvider = pathProvider;
            _globalInfos = globalInfos;

            // _baseDir is fixed here from DocumentsBasePath, with "Web-Portal" passed to
            // WithDefault as the fallback value, so later configuration changes do not alter it.
            _baseDir = _configurationManager.Settings.LecturerAccountOptions.DocumentsBasePath.WithDefault("Web-Portal");
        }

        public void PrepareLecturerContract(IOrmLiteDbContext dbContext,
                                            InternalReport report,
                                            ReportData data,
                                            GlobalId courseId,
                                            GlobalId userAccountId)
        {
        }

        private static readonly ILog s_log = LogManager.GetLogger(typeof(ReportPostProcessor));

        private static readonly string[] s_idNameCandidates = { "D2K_ID", "DOZ_KURS_ID", "ID" };
    }
}
