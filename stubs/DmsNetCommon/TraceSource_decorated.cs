// Stand-in for the maker's shared library DmsNetCommon, which no registry serves:
// only the members that BrowserAuth calls.
using System.Diagnostics;
using System.IO;

namespace DmsNetCommon
{
    public class TraceSource_decorated : TraceSource
    {
        public TraceSource_decorated(string name, SourceLevels level) : base(name, level)
        {
        }
    }

    public static class LogHelper
    {
        /// <summary>Path of the log file for <paramref name="name"/>, in <paramref name="folder"/> or the temp folder.</summary>
        public static string LogFile(string name, string folder)
        {
            return Path.Combine(folder ?? Path.GetTempPath(), name + ".log");
        }
    }
}
