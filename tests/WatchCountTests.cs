/*
 * Exercises watchCount's two rate windows: each check returns true while the current window still
 * has room and false once its limit is reached. After the window elapses, a fresh count starts.
 * Traces go to the traces event only while traceFlag is set, and outcomes are written to logFile.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using com.solnobex.tool;
using Xunit;

namespace Tests
{
    public class WatchCountTests
    {
        [Fact]
        public void PerSecondWindowAllowsFiveCalls()
        {
            using var w = new watchCount();
            var traces = new List<string>();
            w.traces += traces.Add;
            // Five calls fit in one second, and the sixth is refused; with traceFlag unset,
            // nothing is traced.
            for (int i = 0; i < 5; i++) Assert.True(w.checkOrderCountBySecond());
            Assert.False(w.checkOrderCountBySecond());
            Assert.Empty(traces);

            Thread.Sleep(1100);
            w.traceFlag = true;
            Assert.True(w.checkOrderCountBySecond());
            // After 1.1 s a new window starts, so the count restarts at 1.
            Assert.EndsWith("count = 1", Assert.Single(traces));
        }

        [Fact]
        public void PerMinuteWindowLogsEveryOutcome()
        {
            string log = Path.GetTempFileName();
            // With Minute at 1000 and MaxCountMinute at 2, the "minute" window lasts one second
            // and allows two calls.
            using var w = new watchCount { Minute = 1000, MaxCountMinute = 2, logFile = log };
            Assert.True(w.checkOrderCountByMinute());
            Assert.True(w.checkOrderCountByMinute());
            Assert.False(w.checkOrderCountByMinute());
            Thread.Sleep(1100);
            Assert.True(w.checkOrderCountByMinute());

            string[] lines = File.ReadAllLines(log, Encoding.GetEncoding(950));
            File.Delete(log);
            // One line is logged per call, including the refused one, which shows count 2, and the
            // first call of the new window shows count 1.
            Assert.Equal(4, lines.Length);
            Assert.EndsWith("count = 2", lines[2]);
            Assert.EndsWith("count = 1", lines[3]);
        }
    }
}
