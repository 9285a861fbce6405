/*
 * Limits call rates with two fixed windows, each timed by a Stopwatch: checkOrderCountBySecond
 * allows up to MaxCountSecond calls per Second milliseconds, and checkOrderCountByMinute up to
 * MaxCountMinute calls per Minute milliseconds. Each window starts at its first counted call and,
 * once its length has passed, restarts with a cleared count. The per-second check reports only
 * through the traces event when traceFlag is set, while the per-minute check also appends every
 * result to logFile. The two checks keep separate counters, so a caller wanting both limits must
 * call both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace com.solnobex.tool
{
    public class watchCount : IDisposable
    {

        private delegate void tracehandlem(string msg);
        public delegate void tracehandles(string msg);

        private event tracehandlem tracem;
        /// <summary>
        /// Raised with the per-second check's status text, but only while traceFlag is true.
        /// </summary>
        public event tracehandles traces;


        StreamWriter logStreamWriter;
        /// <summary>
        /// Default log path for the per-minute check; logFile can replace it before the first
        /// check.
        /// </summary>
        string _logfile = @"C:\Program Files\AEFutureMaster(branozo)_LOG\API\watchCount.log";

        Stopwatch _watchs;
        Stopwatch _watchm;

        /// <summary>
        /// Defaults are 5 calls per 1000 ms window and 100 calls per 60000 ms window.
        /// </summary>
        int _Counts_MAX = 5;
        int _Counts = 0;
        int _Countm_MAX = 100;

        long _second_MAX = 1000;
        long _minute_MAX = 60000;

        int _Countm = 0;
        bool _traceFlag = false;

        protected internal watchCount()
        {
            // Registering the code-page provider makes Encoding.GetEncoding(950) in WriteLog work
            // on runtimes that ship only the core encodings. Without it that call throws, the
            // throw is swallowed, and no log line is written.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _watchs = new Stopwatch();
            _watchm = new Stopwatch();
        }

        /// <summary>
        /// Limit changes apply on the next check without resetting the running count: lowering the
        /// limit to 3 while 4 calls are counted blocks the next call in that window.
        /// </summary>
        protected internal int MaxCountSecond
        {
            get { return _Counts_MAX; }
            set { _Counts_MAX = value; }
        }

        protected internal int MaxCountMinute
        {
            get { return _Countm_MAX; }
            set { _Countm_MAX = value; }
        }

        protected internal string logFile
        {
            get { return _logfile; }
            set { _logfile = value; }
        }

        protected internal bool traceFlag
        {
            get { return _traceFlag; }
            set { _traceFlag = value; }
        }

        /// <summary>
        /// Window lengths are in milliseconds. The checks test elapsed &gt; value - 1, so a window
        /// ends once elapsed reaches the value.
        /// </summary>
        protected internal long Second
        {
            get { return _second_MAX; }
            set { _second_MAX = value; }
        }

        protected internal long Minute
        {
            get { return _minute_MAX; }
            set { _minute_MAX = value; }
        }

        /// <summary>
        /// With defaults, calls 1 to 100 inside one window return true and call 101 returns false.
        /// The first call at or after 60000 ms from the window start restarts the window and
        /// returns true with count 1. Every call writes a log line, whether blocked or not.
        /// </summary>
        protected internal bool checkOrderCountByMinute()
        {
            if (_watchm.ElapsedMilliseconds > _minute_MAX - 1) {
                _watchm.Reset();
                _watchm.Stop();
                _Countm = 0;
                _watchm.Start();
            }
            

            // A count of 0 means no window is open, either on the first call ever or just after
            // the clear above, so the stopwatch restarts to begin the window at this call.
            if (_Countm == 0)
            {
                _watchm.Reset();
                _watchm.Stop();
                _watchm.Start();
            }

            if (_Countm < _Countm_MAX)
            {
                if (_watchm.ElapsedMilliseconds > _minute_MAX - 1)
                {
                    _watchm.Reset();
                    _watchm.Stop();
                    _Countm = 0;
                    onTracem("ms : " + _watchm.ElapsedMilliseconds.ToString() + " count = " + _Countm.ToString());
                    return false;
                }
                _Countm++;
            }
            else
            {
                if (_watchm.ElapsedMilliseconds > _minute_MAX -1)
                {
                    _watchm.Reset();
                    _watchm.Stop();
                    _watchm.Start();
                    _Countm = 0;
                }
                else
                {
                    onTracem("ms : " + _watchm.ElapsedMilliseconds.ToString() + " count = " + _Countm.ToString());
                    return false;
                }
            }
            onTracem("ms : " + _watchm.ElapsedMilliseconds.ToString() + " count = " + _Countm.ToString());
            return true;
        }

        /// <summary>
        /// With defaults, the first call opens the window with count 1, calls 2 to 5 inside it
        /// raise the count and return true, and the sixth returns false with a block trace. Any
        /// call at or after 1000 ms restarts the window with count 1. Blocked calls do not add to
        /// the count.
        /// </summary>
        protected internal bool checkOrderCountBySecond()
        {
            if (_Counts == 0)
            {
                _watchs.Reset();
                _watchs.Stop();
                _watchs.Start();
                _Counts = 1;
                onTraces("ms : " + _watchs.ElapsedMilliseconds.ToString() + " count = " + _Counts.ToString());
                return true;
            }
            else if (_watchs.ElapsedMilliseconds > _second_MAX - 1)
            {
                _watchs.Reset();
                _watchs.Stop();
                _watchs.Start();
                _Counts = 1;
                onTraces("ms : " + _watchs.ElapsedMilliseconds.ToString() + " count = " + _Counts.ToString());
                return true;
            }
            else
            {
                if (_Counts < _Counts_MAX)
                {
                    _Counts++;
                }
                else
                {
                    if (_watchs.ElapsedMilliseconds > _second_MAX - 1)
                    {
                        _watchs.Reset();
                        _watchs.Stop();
                        _watchs.Start();
                        _Counts = 0;
                    }
                    else
                    {
                        onTraces("ms : " + _watchs.ElapsedMilliseconds.ToString() + " count = " + _Counts.ToString() + " block!");
                        return false;
                    }
                }
                onTraces("ms : " + _watchs.ElapsedMilliseconds.ToString() + " count = " + _Counts.ToString());
                return true;
            }
        }

        /// <summary>
        /// Appends one line stamped to the millisecond and encoded in code page 950. Any exception,
        /// such as a missing folder or denied access, is swallowed so that logging never fails a
        /// check.
        /// </summary>
        private void WriteLog(string text)
        {
            string logText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "  " + text + "\r\n";
            try
            {

                System.IO.File.AppendAllText(_logfile, logText, Encoding.GetEncoding(950));

            }
            catch (Exception)
            {
            }
            finally
            {
                if (logStreamWriter != null)
                {
                    logStreamWriter.Close();
                }
            }
        }

        private void onTraces(string Data)
        {
            if (_traceFlag) {
                traces?.Invoke(Data);
            }
        }
        /// <summary>
        /// Unlike onTraces, this always writes to the log file; only raising the event depends on
        /// traceFlag.
        /// </summary>
        private void onTracem(string Data)
        {
            WriteLog(Data);
            if (_traceFlag) {
                if (tracem != null) tracem(Data);
            }
        }

        /// <summary>
        /// Does nothing besides suppressing finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
