/*
 * Declares a singleton reporting contract, registered with StructureMap, with error, statistic and
 * debug logging. Each of the three channels has its own enabled flag, and each has overloads for a
 * plain message and for a message with params arguments.
 */
using System;
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default", IsSingleton=true)]
    public interface IReport
    {
        bool IsStatisticReportingEnabled { get; }
        bool IsErrorReportingEnabled { get; }
        bool IsDebugReportingEnabled { get; }

        /// <summary>
        /// Logs a whole ReportGroup rather than a single name and message.
        /// </summary>
        void LogCustomGroup(ReportGroup group);
        
        void LogError(string name, object message);
        
        /// <summary>
        /// Error logging alone has overloads that carry a System.Exception, with or without params
        /// arguments.
        /// </summary>
        void LogError(string name, string message, System.Exception exception);
        
        void LogError(string name, string message, params object[] args);
        
        void LogError(string name, string message, System.Exception exception, params object[] args);
        
        void LogStatistic(string name, string message);
        
        void LogStatistic(string name, string message, params object[] args);

        void LogDebug(string name, string message);
        void LogDebug(string name, string message, params object[] args);
    }
}
