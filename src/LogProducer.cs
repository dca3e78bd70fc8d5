/*
 * Holds the level filter, time and debug-output settings that all producers share, and builds a
 * LogData for each accepted message; derived producers override the six-argument LogMessage to
 * store or forward what it returns. Constructing any producer registers it in Logging.Log, so the
 * most recently built one is what the services log through.
 */
using System;
using System.Diagnostics;
using Norrelix.Log.Producer.Common;

namespace Norrelix.Log.Producer
{
    public abstract class LogProducer : IDisposable
    {
        private readonly string _logSource;

        protected LogProducer(LogEntryType minLogLevel, bool useUtcTime, bool alsoDebugWriteLine, string logSource)
        {
            MinLogLevel = minLogLevel;
            UseUtcTime = useUtcTime;
            AlsoDebugWriteLine = alsoDebugWriteLine;
            _logSource = logSource;
            Logging.Log = this;
        }

        public LogEntryType MinLogLevel { get; set; }
        public bool UseUtcTime { get; set; }
        public bool AlsoDebugWriteLine { get; set; }

        public virtual LogData LogMessage(LogEntryType type, string message, string internalMessage, long? internalDataLink, string source, string jsonObject)
        {
            // Lower values are more severe, so with MinLogLevel Warning (2) a Log entry (4)
            // returns null while Error (1) and Warning pass; callers must accept a null result.
            if (type > MinLogLevel)
                return null;

            if (AlsoDebugWriteLine)
                Debug.WriteLine(message);

            // A null or empty source falls back to the source given at construction, and the
            // three-argument overload always passes "".
            return new LogData
            {
                TimeStamp = UseUtcTime ? DateTime.UtcNow : DateTime.Now,
                Message = message,
                Type = type,
                InternalDataLink = internalDataLink,
                InternalMessage = internalMessage,
                LogSource = string.IsNullOrEmpty(source) ? _logSource : source,
                Payload = jsonObject
            };
        }

        public LogData LogMessage(LogEntryType type, string message, string internalMessage)
        {
            return LogMessage(type, message, internalMessage, null, "", null);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Shuts the producer down through the IDisposable that a derived producer implements.
        /// </summary>
        public virtual void Close()
        {
            ((IDisposable)this).Dispose();
        }
    }
}
