using System;
using System.Collections.Generic;
using System.Diagnostics;
using Norrelix.Log.Producer.Common;

namespace Norrelix.Log.Producer
{
    public class EventLogProducer : LogProducerCore
    {
        private readonly bool _logCanWrite;
        private readonly string _sourceName;
        private readonly EventLog _eventLog = new EventLog();

        public EventLogProducer(
            string sourceName,
            string folder,
            LogEntryType minLogLevel = LogEntryType.Warning,
            bool useUtcTime = true,
            bool alsoDebugWriteLine = true,
            long? maximumKilobytesLogSize = default(long?),
            OverflowAction overflowPolicy = OverflowAction.OverwriteAsNeeded, 
            bool enableWcfHost = true,
            string restEndPoint = "")
            : base(minLogLevel, useUtcTime, alsoDebugWriteLine, logSource: sourceName, enableWcfLoggingHost: enableWcfHost, restEndPoint: restEndPoint)
        {
            _sourceName = sourceName;
            _logCanWrite = false;

            try
            {
                if (!EventLog.SourceExists(folder))
                    EventLog.CreateEventSource(folder, sourceName);
            }
            catch
            {
                throw new Exception("Need Admin rights!");
            }

            _logCanWrite = true;
            _eventLog.Source = folder;
            _eventLog.Log = sourceName;

            if (maximumKilobytesLogSize.HasValue)
                _eventLog.MaximumKilobytes = maximumKilobytesLogSize.Value;

            _eventLog.ModifyOverflowPolicy(overflowPolicy, 5);
        }

        public override LogData[] ReadHistoricalLogData(DateTime startTime, DateTime? endTime)
        {
            var entries = new List<LogData>();

            foreach (var entry in _eventLog.Entries)
            {
                var eventLogEntry = entry as EventLogEntry;
                if (eventLogEntry != null)
                {
                    if (endTime.HasValue)
                    {
                        if (eventLogEntry.TimeGenerated >= startTime && eventLogEntry.TimeGenerated <= endTime.Value)
                            entries.Add(ConvertWindowsLogEntryToLogData(eventLogEntry));
                    }
                    else if (eventLogEntry.TimeGenerated >= startTime)
                    {
                        entries.Add(ConvertWindowsLogEntryToLogData(eventLogEntry));
                    }
                }
            }
            return entries.ToArray();
        }

        private LogData ConvertWindowsLogEntryToLogData(EventLogEntry entry)
        {
            return new LogData
            {
                TimeStamp = entry.TimeGenerated,
                Message = entry.Message,
                Type = (LogEntryType)entry.EntryType,
            };
        }

        internal override void WriteLog(LogData data)
        {
            if (_logCanWrite)
                EventLog.WriteEntry(_sourceName, data.Message, (EventLogEntryType)data.Type);
        }
    }
}
