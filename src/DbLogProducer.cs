using System;
using Norrelix.Log.Producer.Common;

namespace Norrelix.Log.Producer
{
    public class DbLogProducer : LogProducerCore
    {
        private readonly Action<LogData> _insertFunction;

        public DbLogProducer(Action<LogData> insertFunction, LogEntryType minLogLevel = LogEntryType.Log, bool useUtcTime = true, bool alsoDebugWriteLine = true, bool enableWcfLogging = true, string restEndPoint = "")
            : base(minLogLevel, useUtcTime, alsoDebugWriteLine, logSource: "", enableWcfLoggingHost: enableWcfLogging, restEndPoint: restEndPoint)
        {
            _insertFunction = insertFunction;
        }

        internal override void WriteLog(LogData data)
        {
            _insertFunction?.Invoke(data);

        }
    }
}
