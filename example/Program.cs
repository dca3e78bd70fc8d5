using System;
using Norrelix.Log.Producer;
using Norrelix.Log.Producer.Common;

namespace Example
{
    /// <summary>
    /// Logs each line read from standard input to the console and to example-log.xml,
    /// takes entries over REST at http://localhost:9000, and closes at the end of input.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var log = new ConsoleLogProducerConsumer("example-log.xml", restEndPoint: "http://localhost:9000");
            string line;
            while ((line = Console.ReadLine()) != null)
                log.LogMessage(LogEntryType.Log, line, "");
            log.Close();
        }
    }
}
