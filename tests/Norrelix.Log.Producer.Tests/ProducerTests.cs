/*
 * Exercises the file, database and console producers directly: XmlLogProducer trimming and reading
 * back its file, what triggers its writes, DbLogProducer filtering and going on after a failing
 * insert, and the Example program end to end under a pseudo-terminal.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Norrelix.Log.Producer.Common;
using Xunit;

namespace Norrelix.Log.Producer.Tests
{
    public class ProducerTests
    {
        /// <summary>
        /// A random name per call keeps tests from sharing or inheriting a log file.
        /// </summary>
        internal static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        [Fact]
        public void XmlProducerKeepsTheNewestEntriesAndReadsThemBack()
        {
            var file = TempFile();
            var start = DateTime.UtcNow;
            // With room for three, the oldest of the four warnings is dropped.
            var log = new XmlLogProducer(file, maxLogEntries: 3, minLogLevel: LogEntryType.Warning, enableWcfLogging: false);
            foreach (var message in new[] { "one", "two", "three", "four" })
                log.LogMessage(LogEntryType.Warning, message, "");
            // Log (4) is less severe than the Warning level, so no entry is made and null comes
            // back.
            Assert.Null(log.LogMessage(LogEntryType.Log, "below the level", ""));
            log.Close();
            var written = DateTime.UtcNow;

            var again = new XmlLogProducer(file, enableWcfLogging: false);
            // A new producer reads the file back newest first: four, three, two.
            Assert.Equal(new[] { "four", "three", "two" }, again.ReadHistoricalLogData(start, null).Select(d => d.Message));
            // An end bound taken after Close still takes in all three.
            Assert.Equal(3, again.ReadHistoricalLogData(start, written).Length);
            Assert.Empty(again.ReadHistoricalLogData(start.AddMinutes(-5), start));
            again.Close();
        }

        [Fact]
        public void XmlProducerWritesItsFileEveryHundredEntriesAndEveryFiveSeconds()
        {
            var file = TempFile();
            Func<string, bool> written = message =>
            {
                try
                {
                    return File.ReadAllText(file).Contains(message);
                }
                catch (IOException)
                {
                    return false;
                }
            };
            var log = new XmlLogProducer(file, enableWcfLogging: false);
            for (var i = 1; i <= 100; i++)
                log.LogMessage(LogEntryType.Log, "entry " + i, "");
            // The hundredth entry must reach the file through the entry count, within a bound
            // shorter than the five-second timer.
            Poll.Until(() => written("entry 100"), 3);
            log.LogMessage(LogEntryType.Log, "one more", "");
            // One extra entry is far from another hundred, so only the timer can write it, hence
            // the longer bound.
            Poll.Until(() => written("one more"), 8);
            log.Close();
        }

        [Fact]
        public void DbProducerHandsEntriesAtOrAboveItsLevelToTheInsertFunction()
        {
            var inserted = new ConcurrentQueue<LogData>();
            // The insert function throws for one message; the producer must carry on and still
            // insert the next entry.
            var log = new DbLogProducer(d => { if (d.Message == "database down") throw new InvalidOperationException(); inserted.Enqueue(d); }, LogEntryType.Warning, enableWcfLogging: false);
            log.LogMessage(LogEntryType.Log, "below the level", "");
            log.LogMessage(LogEntryType.Error, "database down", "");
            log.LogMessage(LogEntryType.Error, "failed", "inner", 42, "db", "{\"id\":1}");
            log.Close();

            // Exactly one insert: the Log entry is below Warning and the throwing insert stored
            // nothing.
            var data = Assert.Single(inserted);
            Assert.Equal(LogEntryType.Error, data.Type);
            Assert.Equal("failed", data.Message);
            Assert.Equal("inner", data.InternalMessage);
            Assert.Equal(42, data.InternalDataLink);
            Assert.Equal("db", data.LogSource);
            Assert.Equal("{\"id\":1}", data.Payload);
        }

        [Fact]
        public void ExamplePrintsEachLineInColorAndKeepsItInItsFile()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe");
            // script gives Mono a pseudo-terminal 120 columns wide, so the console producer colors
            // and pads its lines as it would on a real console.
            var start = new ProcessStartInfo("script", $"-qec \"stty cols 120; TERM=xterm mono '{example}'\" /dev/null")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            string output;
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write("hello one\nhello two\n");
                process.StandardInput.Close();
                output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
            }

            foreach (var message in new[] { "hello one", "hello two" })
            {
                // Mono's console driver may ask for the cursor position (ESC [6n) between any two writes
                var line = output.Split('\n').Single(l => l.Contains(message + " ")).Replace("\u001b[6n", "");
                // ANSI codes 44 and 37 set a blue background and white text.
                Assert.Contains("\u001b[44m\u001b[37m", line);
                // Strips escape sequences and the trailing carriage return, leaving only the
                // printed text.
                var text = Regex.Replace(line, @"\u001b(\[[0-9;?]*[A-Za-z]|[=>])", "").TrimEnd('\r');
                // The text begins with a digit of the timestamp and the message is padded with
                // spaces.
                Assert.Matches(@"^\d.* " + message + " +$", text);
                // Padding fills one column less than the 120-column width.
                Assert.Equal(119, text.Length);
            }

            var history = new ConsoleLogProducerConsumer(Path.Combine(dir, "example-log.xml"), enableWcfLogging: false);
            // The file lands in the example's working directory and is read back newest first.
            Assert.Equal(new[] { "hello two", "hello one" }, history.ReadHistoricalLogData(DateTime.MinValue, null).Select(d => d.Message));
            history.Close();
        }
    }
}
