using System;
using Norrelix.Log.Producer.Common;

namespace Norrelix.Log.Producer
{
    public class ConsoleLogProducerConsumer : LogProducerCore
    {
        private readonly FileWriter _fw;

        public ConsoleLogProducerConsumer(string alsoWriteItInFile = "", int maxLogEntriesInFile = 10000, LogEntryType minLogLevel = LogEntryType.Log, bool useUtcTime = true, bool alsoDebugWriteLine = false, bool enableWcfLogging = true, string restEndPoint = "")
            : base(minLogLevel, useUtcTime, alsoDebugWriteLine, logSource: "", enableWcfLoggingHost: enableWcfLogging, restEndPoint: restEndPoint)
        {
            if (!string.IsNullOrEmpty(alsoWriteItInFile))
                _fw = new FileWriter(alsoWriteItInFile, maxLogEntriesInFile, 100);
        }

        public override LogData[] ReadHistoricalLogData(DateTime startTime, DateTime? endTime)
        {
            if (_fw == null)
                return base.ReadHistoricalLogData(startTime, endTime);
            return _fw.GetLogEntries(startTime, endTime);
        }

        internal override void WriteLog(LogData data)
        {
            var defaultConsoleColorBackground = Console.BackgroundColor;
            var defaultConsoleColorForeground = Console.ForegroundColor;

            _fw?.Write(data);

            switch (data.Type)
            {
                case LogEntryType.Error:
                    Console.BackgroundColor = ConsoleColor.Red;
                    Console.ForegroundColor = ConsoleColor.White;
                    break;
                case LogEntryType.Warning:
                    Console.BackgroundColor = ConsoleColor.Yellow;
                    Console.ForegroundColor = ConsoleColor.Black;
                    break;
                case LogEntryType.Log:
                    Console.BackgroundColor = ConsoleColor.Blue;
                    Console.ForegroundColor = ConsoleColor.White;
                    break;
            }

            var lines = data.Message.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            var isFirstLine = true;
            var timeStampIndent = string.Empty;

            foreach (var split in lines)
            {
                if (isFirstLine)
                {
                    var lineStart = string.Format("{0:G} ", data.TimeStamp);
                    timeStampIndent = new string(' ', lineStart.Length);
                    isFirstLine = false;
                    Console.WriteLine((lineStart + split).PadRight(Console.WindowWidth - 1));
                }
                else
                    Console.WriteLine((timeStampIndent + split).PadRight(Console.WindowWidth - 1));
            }

            Console.BackgroundColor = defaultConsoleColorBackground;
            Console.ForegroundColor = defaultConsoleColorForeground;
        }

        public override void Close()
        {
            base.Close();
            if (_fw != null)
            {
                _fw.Stop();
                _fw.Save();
            }
        }
    }
}
