using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using DmsNetCommon;

namespace BrowserAuth.Tracer {
    /// <summary>Custom wrapper around a renderer logging function.</summary>
    /// <seealso cref="T:DmsNetCommon.TraceSource_decorated" />
    public class TraceSourceDecorated : TraceSource_decorated
    {
        /// <summary>
        /// Used as the event id for every entry written by this source.
        /// </summary>
        private int LogId { get; set; }

        /// <summary>
        /// Maps to the process-wide Trace.AutoFlush, so it affects every Trace listener, not only
        /// this source.
        /// </summary>
        public bool AutoFlush
        {
            get
            {
                return Trace.AutoFlush;
            }
            set
            {
                Trace.AutoFlush = value;
            }
        }

        public TraceSourceDecorated(string name, SourceLevels level)
            : base(name, level)
        {
            // Each entry reaches the file without an explicit flush, so the log survives an abrupt
            // exit.
            AutoFlush = true;
            // When no path is returned (null or empty), no file listener is added.
            var logfilepath = LogHelper.LogFile(name, null);
            if (!String.IsNullOrEmpty(logfilepath))
            {
                this.Listeners.Add(new TextWriterTraceListener(logfilepath));
            }
        }

        public TraceSourceDecorated(string name, SourceLevels level, int logId) : this(name, level)
        {
            this.LogId = logId;
        }

        public void TraceData(TraceEventType eventType, object data,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
                // file, member and line are filled by the compiler but not written.
                base.TraceData(eventType, this.LogId, data);
        }

        /// <summary>Customization of the TraceData for better guarantee to log the content.</summary>
        /// <param name="eventType">severity of the message</param>
        /// <param name="data">a string (or just one item object) message to log</param>
        /// <param name="datalist">optional params list of items to log</param>
        /// <param name="file">optional source code path - no need to fill</param>
        /// <param name="member">optional source member - no need to fill</param>
        /// <param name="line">optional source code line - no need to fill</param>
        public void TraceData(TraceEventType eventType, object data, object[] datalist,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            var str = new StringBuilder();
            // A null data gives "", so data "a" with {1, null} logs "a, 1, null", and empty data
            // with {null} logs "null".
            str.Append(Convert.ToString(data));
            if (datalist != null)
            {
                foreach (var item in datalist)
                {
                    // The separator goes only after existing text, so there is never a leading ",
                    // ".
                    if (str.Length > 0)
                    {
                        str.Append(", ");
                    }
                    str.Append(item == null ? "null" : Convert.ToString(item));
                }
            }
            base.TraceData(eventType, this.LogId, str.ToString());
        }

        /// <summary>Customization of the TraceData with locationinfo i.e. path of the source file where the write method appear and line number of the write method.</summary>
        /// <param name="eventType">severity of the message</param>
        /// <param name="message">a string (or just one item object) message to log</param>
        /// <param name="file">optional source code path - no need to fill</param>
        /// <param name="member">optional source member - no need to fill</param>
        /// <param name="line">optional source code line - no need to fill</param>
        public void TraceEvent(TraceEventType eventType, string message,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            // Writes through TraceData, so the location arguments are not written here either.
            base.TraceData(eventType, this.LogId, message);
        }
    }
}
