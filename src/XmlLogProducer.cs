using System;
using Norrelix.Log.Producer.Common;

namespace Norrelix.Log.Producer
{
    public class XmlLogProducer : LogProducerCore
    {
        private readonly FileWriter _fw;

        public XmlLogProducer(string logFileName, int maxLogEntries = 10000, LogEntryType minLogLevel = LogEntryType.Log, bool useUtcTime = true, bool alsoDebugWriteLine = true, bool enableWcfLogging = true, string restEndPoint = "")
            : base(minLogLevel, useUtcTime, alsoDebugWriteLine, logSource: "", enableWcfLoggingHost: enableWcfLogging, restEndPoint: restEndPoint)
        {
            _fw = new FileWriter(logFileName, maxLogEntries, 100);
        }

        public override LogData[] ReadHistoricalLogData(DateTime startTime, DateTime? endTime)
        {
            if (_fw == null)
                return base.ReadHistoricalLogData(startTime, endTime);
            return _fw.GetLogEntries(startTime, endTime);
        }

        internal override void WriteLog(LogData data)
        {
            _fw.Write(data);
        }

        public override void Close()
        {
            base.Close();
            _fw.Stop();
            _fw.Save();
        }
    }
}
