/*
 * Keeps an in-memory, newest-first list of LogData entries capped at a maximum count, and mirrors
 * it to an XML file. The constructor loads any existing file and starts a background task that
 * calls Save every five seconds. Save writes only when Write has marked the list dirty, and Write
 * also saves directly after every N additions. All list access and saving go through _writeLock.
 * Stop ends the background task at its next wake-up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrelix.Serialize;

namespace Norrelix.Log.Producer.Common
{
    public class FileWriter
    {
        readonly bool _isInitializing;

        readonly AutoResetEvent _autoEvent = new AutoResetEvent(true);
        readonly string _logFileName;
        readonly int _maxLogEntries;
        /// <summary>
        /// This is the number of Write calls between immediate saves; with the default of 100, the
        /// 100th write since the last save calls Save at once.
        /// </summary>
        private readonly int _storeItEveryNElement;
        readonly object _writeLock = new object();
        readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public FileWriter(string logFileName, int maxLogEntries, int storeItEveryNElement = 100)
        {
            _isInitializing = true;
            _logFileName = logFileName;
            _maxLogEntries = maxLogEntries;
            _storeItEveryNElement = storeItEveryNElement;
            var xml = "";
            if (File.Exists(_logFileName))
                xml = File.ReadAllText(_logFileName);
            Data = NorrelixDeserialize.FromXml<List<LogData>>(xml);
            // A null deserialization result is replaced by an empty list, so Data is never null
            // when Write or GetLogEntries run.
            if (Data == null)
                Data = new List<LogData>();
            _autoEvent.Set();
            _isInitializing = false;
            _delayedWriter= new Task(()=>
            {
                while (true)
                {
                    // The loop sleeps before it checks cancellation, so Stop takes effect up to
                    // five seconds later, and the loop makes no final save on exit.
                    Thread.Sleep(5000);
                    if(_cts.IsCancellationRequested)
                        return;
                    lock (_writeLock)
                    {
                        Save();
                    }
                }
            } );
            _delayedWriter.Start();
        }

        /// <summary>
        /// Write sets this dirty flag and Save clears it, so timer ticks during idle periods cause
        /// no disk writes.
        /// </summary>
        private bool _needWrite;

        public void Stop()
        {
            _cts.Cancel();
        }

        private Task _delayedWriter;

        private int _counter;
        public List<LogData> Data { get; set; }

        public LogData[] GetLogEntries(DateTime startTime, DateTime? endTime)
        {
            // Matching entries are copied into an array inside the lock, so callers get a snapshot
            // that later writes cannot change; both time bounds are inclusive.
            lock (_writeLock)
            {
                if (endTime.HasValue)
                    return
                        Data
                            .Where(d => d.TimeStamp >= startTime && d.TimeStamp <= endTime)
                            .ToArray();
                return
                    Data
                        .Where(d => d.TimeStamp >= startTime)
                        .ToArray();
            }
        }

       

        public void Write(LogData data)
        {
            if (_isInitializing)
                // wait for cleanup up
                _autoEvent.WaitOne();


            lock (_writeLock)
            {
                _counter++;
                _needWrite = true;
                // The oldest entries are trimmed from the end before the new one goes to the
                // front. With a cap of 3 and 3 stored entries, one is removed and the insert
                // brings the count back to 3.
                while (Data.Count >= _maxLogEntries)
                {
                    Data.Remove(Data.Last());
                }
                Data.Insert(0, data);
                // Save takes _writeLock again. Monitor locks are reentrant, so this nested call
                // does not deadlock.
                if (_counter >= _storeItEveryNElement)
                    Save();
            }
        }

        public void Save()
        {
            lock (_writeLock)
            {
                if (!_needWrite)
                    return;
                _needWrite = false;
                var xml = Data.ToXml();
                // The old file is deleted before writing. If the write then fails, _needWrite is
                // restored, so the timer loop retries on its next cycle.
                if (File.Exists(_logFileName))
                    File.Delete(_logFileName);
                try
                {
                    File.WriteAllText(_logFileName, xml);
                }
                catch
                {
                    _needWrite = true;
                }
                // The counter resets whether or not the write succeeded, so the next immediate
                // save comes after another N writes.
                _counter = 0;
            }
        }
    }
}
