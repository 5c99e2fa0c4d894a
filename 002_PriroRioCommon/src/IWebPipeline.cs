/*
 * Declares a StructureMap plugin contract for building and running a web-service content query.
 * Callers open and close groups joined by And or Or, add terms and compared text fields, and then
 * submit the query. They poll with QueryCheck and read the outcome with QueryResult.
 */
using StructureMap;

namespace PriroRio.Common
{
    public enum WsContentQueryType
    {
        WsContentQuery_And = 0,
        WsContentQuery_Or = 1
    }

    public enum WsCompareType
    {
        WsCompareType_Equals = 0,
        WsCompareType_NotEquals = 1,
        WsCompareType_Contains = 2,
        WsCompareType_GreaterThan = 3,
        WsCompareType_GreaterThanEqual = 4,
        WsCompareType_LessThan = 5,
        WsCompareType_LessThanEqual = 6
    }

    /// <summary>
    /// basic return codes from the actual web services
    /// </summary>
    public enum PipelineReturnCode
    {
        /// <summary>
        /// Only these three return codes are named; other values are not covered by the enum.
        /// </summary>
        Success = 0,                     // everything worked
        RequestInactive = 1073745921,    // request inactive
        RequestActive = 1073745922       // request still in progress
    }

    [PluginFamily("Default")]
    public interface IWebPipeline
    {
        void ResetPipeline();
        void QueryOpenGroup(WsContentQueryType type);
        void QueryCloseGroup();
        /// <summary>
        /// QueryAddTerm takes just a tag and a value, while QueryAddText adds case sensitivity and
        /// a WsCompareType.
        /// </summary>
        void QueryAddTerm(string tag, string value);
        void QueryAddText(string tag, string value, bool caseSensitive, WsCompareType compareType);
        /// <summary>
        /// Submit takes an unsigned hit limit and an unsigned timeout; QueryCheck takes an unsigned
        /// wait and returns a bool.
        /// </summary>
        bool QuerySubmit(uint maxHits, uint timeout);
        bool QueryCheck(uint wait);
        void QueryCancel();
        void QueryReset();
        string QueryResult();
    }
}
