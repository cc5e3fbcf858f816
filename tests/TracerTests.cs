/*
 * Checks that TraceSourceDecorated writes to the file LogHelper.LogFile names for its source in
 * the temp folder, one line per call, formatted as name, level, id, then message, with data items
 * joined by commas and a null item written as null.
 */
using System;
using System.Diagnostics;
using System.IO;
using BrowserAuth.Tracer;
using DmsNetCommon;
using Xunit;

namespace BrowserAuth.Tests
{
    public class TracerTests
    {
        [Fact]
        public void WritesItsLinesToTheLogFileThatLogHelperNames()
        {
            string name = "BrowserAuthTest" + Guid.NewGuid().ToString("N");
            string path = LogHelper.LogFile(name, null);
            var log = new TraceSourceDecorated(name, SourceLevels.Verbose, 7);
            log.TraceData(TraceEventType.Verbose, "first");
            log.TraceData(TraceEventType.Warning, "items", new object[] { 1, null, "x" });
            log.TraceEvent(TraceEventType.Error, "an event");
            // Closing first flushes every line before the file is read.
            log.Close();

            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            Assert.Equal(new[] {
                name + " Verbose: 7 : first",
                name + " Warning: 7 : items, 1, null, x",
                name + " Error: 7 : an event" }, lines);
        }
    }
}
