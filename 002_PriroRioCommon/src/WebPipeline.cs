/*
 * Wraps a native update-database query library behind IWebPipeline. A pipeline handle is opened on
 * first use, and query groups, terms and text conditions are added to it. The query is then
 * submitted, checked, cancelled or reset through protected overrides of PipelineBase, and its
 * result text is read back. The handle lives in one instance field, so all calls on an instance
 * share one native pipeline until ResetPipeline closes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using StructureMap;

namespace PriroRio.Common
{
    [Pluggable("Default")]
    public class WebPipeline : PipelineBase, IWebPipeline
    {
        #region WsUd2.dll Externs 
        /// <summary>
        /// Every entry point uses cdecl and ANSI strings and returns an int status code, which the
        /// managed methods either pass to CheckResult or return unchanged. The open call writes the
        /// pipeline's int handle through its out parameter.
        /// </summary>
        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdOpen(
                                            [In, MarshalAs(UnmanagedType.LPStr)]
                                            String idString,
                                            [In, MarshalAs(UnmanagedType.LPStr)]
                                            String protocolVersion,
                                            [In, MarshalAs(UnmanagedType.LPStr)]
                                            String database,
                                            [In, MarshalAs(UnmanagedType.LPStr)]
                                            String schema,
                                            [In, MarshalAs(UnmanagedType.LPStr)]
                                            String language,
                                            [Out]
                                            out int pPipeline );
        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdClose( [In] int pipeline );

        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQueryOpenGroup([In] int pipeline, [In] int queryType);

        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQueryCloseGroup([In] int pipeline);

        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQueryAddTerm(
                                                    [In]
                                                    int pipeline,
                                                    [In, MarshalAs(UnmanagedType.LPStr)]
                                                    String tag,
                                                    [In, MarshalAs(UnmanagedType.LPStr)]
                                                    String value );
        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQueryAddText(
                                                [In]
                                                int pipeline,
                                                [In, MarshalAs(UnmanagedType.LPStr)]
                                                String tag,
                                                [In, MarshalAs(UnmanagedType.LPStr)]
                                                String value,
                                                [In]
                                                bool caseSensitive,
                                                [In]
                                                int compareType );
        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQuerySubmit( [In] int pipeline, [In] uint maxHits, [In] uint timeout);

        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQueryCheck([In]int pipeline,[In]uint wait);

        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQueryCancel([In]int pipeline);

        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQueryReset(int pipeline);

        /// <summary>
        /// The native side writes the result text into the StringBuilder, whose capacity sets the
        /// size of the buffer passed during marshaling.
        /// </summary>
        [DllImport("NiWsUd2.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsUdQueryResult([In]int pipeline,
                                                  StringBuilder result);

        #endregion

        #region Pipeline Management Functions

        /// <summary>
        /// Zero means no pipeline is open. _CreatePipeline opens one only from this state, and
        /// ResetPipeline returns to it.
        /// </summary>
        int _pipelineHandle = 0;
        static String _idString = "UpdateWizard";
        static String _database = "updates";
        static String _protocolVersion = "2.0";

        /// <summary>
        /// Resolved from StructureMap when the class is first used, and shared by all instances.
        /// </summary>
        static readonly IReport _log = StructureMap.ObjectFactory.GetInstance<IReport>();

        private void _CreatePipeline()
        {
            // Because the open is skipped when the handle is nonzero, every query method can call
            // this first without opening a second native pipeline.
            if ( _pipelineHandle == 0 )
            {
                try
                {
                    // A failure from the open or its status check is logged under the source
                    // WebPipeline:WebPipeline and rethrown to the query method that needed the
                    // pipeline.
                    CheckResult( WsUdOpen( _idString, UpdateConstants.UpdateServiceVersion.ToString(), _database, _protocolVersion, UpdateConstants.Locale, out _pipelineHandle ) );
                }
                catch( Exception e ) { _log.LogError("WebPipeline:WebPipeline",e); throw; }
            }
        }
        public void ResetPipeline()
        {
            // Errors from closing are swallowed and the finally block zeroes the handle
            // regardless, so the next query method opens a fresh pipeline. With no pipeline open,
            // this call does nothing.
            if( _pipelineHandle != 0 )
            {
                try
                {
                    try
                    {
                        CheckResult( WsUdClose( _pipelineHandle ) );
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    _pipelineHandle = 0;
                }
            }
        }

        /// <summary>
        /// Closes the native pipeline when the object is collected, for callers that never call
        /// ResetPipeline themselves.
        /// </summary>
        ~WebPipeline()
        {
            ResetPipeline();
        }

        #endregion

        /// <summary>
        /// These overrides use the handle as it stands and never open a pipeline, so a query method
        /// must run first to give them a nonzero handle. Their status codes go back to the caller
        /// without passing through CheckResult.
        /// </summary>
        protected override int _Submit(uint maxHits, uint timeout)
        {
            return WsUdQuerySubmit(_pipelineHandle, maxHits, timeout);
        }

        protected override int _Check(uint wait)
        {
            return WsUdQueryCheck(_pipelineHandle, wait);
        }

        protected override int _Reset()
        {
            return WsUdQueryReset(_pipelineHandle );
        }

        protected override int _Cancel()
        {
            return WsUdQueryCancel(_pipelineHandle);
        }

        #region Query Functions

        /// <summary>
        /// Each query method opens the pipeline first if needed, so the first call of a query is
        /// what starts it. The query-type and compare-type enums are passed as their int values.
        /// </summary>
        public void QueryOpenGroup(WsContentQueryType type)
        {
            _CreatePipeline();
            CheckResult(WsUdQueryOpenGroup(_pipelineHandle, (int)type));
        }

        public void QueryCloseGroup()
        {
            _CreatePipeline();
            CheckResult(WsUdQueryCloseGroup(_pipelineHandle));
        }

        public void QueryAddTerm(string tag, string value)
        {
            _CreatePipeline();
            CheckResult(WsUdQueryAddTerm(_pipelineHandle, tag, value));
        }

        public void QueryAddText(string tag, string value, bool caseSensitive, WsCompareType compareType)
        {
            _CreatePipeline();
            CheckResult(WsUdQueryAddText(_pipelineHandle, tag, value, caseSensitive, (int)compareType));
        }

        public string QueryResult()
        {
            _CreatePipeline();
            // The buffer is sized to 999999 characters before the call. The native function fills
            // it, and the text is read back with ToString.
            StringBuilder result = new StringBuilder(999999);
            CheckResult(WsUdQueryResult(_pipelineHandle, result));
            return result.ToString();
        }

        #endregion
    }

}
