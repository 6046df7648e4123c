/*
 * Declares a disposable query context. It carries a stop watch, string-keyed CourseDetails, the
 * export type and an explain-status flag.
 */
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ICourseDetailsQueryContext : IQueryContext, IDisposable
    {
        StopWatchContext StopWatch { get; }
        Dictionary<string, CourseDetails> Courses { get; }
        ExportType ExportType { get; }
        bool ExplainStatus { get; }
        /// <summary>
        /// OnlyCoreData and StatusProcessingOptions are the only settable members.
        /// </summary>
        bool OnlyCoreData { get; set; }
        ICourseStatusProcessingOptions StatusProcessingOptions { get; set; }
    }
}
