/*
 * Checks that a cloud producer's entries survive Close and can be read back by a second producer
 * on the same table, keeping their type, payload and source.
 */
using System;
using System.Linq;
using Norrelix.Log.Producer.Common;
using Xunit;

namespace Norrelix.Log.Producer.Tests
{
    /// <summary>Runs against Azurite's Table API on 127.0.0.1:10002, which test.sh starts.</summary>
    public class CloudTests
    {
        [Fact]
        public void CloudProducerWritesItsBatchOnCloseAndReadsItBack()
        {
            const string storage = "UseDevelopmentStorage=true";
            // A fresh table per run keeps earlier runs out of the count, and the letter prefix
            // with the hyphen-free Guid keeps the name alphanumeric.
            var table = "log" + Guid.NewGuid().ToString("N");
            // Timestamps come from the producer's clock, so the window starts five seconds early
            // as a margin.
            var start = DateTime.UtcNow.AddSeconds(-5);
            var log = new CloudLogProducer(storage, table, "tests", enableWcfLoggingHost: false);
            log.LogMessage(LogEntryType.Warning, "warned", "inner", 7, "", "{\"id\":7}");
            log.LogMessage(LogEntryType.Log, "posted", "", null, "web", null);
            log.LogMessage(LogEntryType.Error, "failed", "");
            log.Close();

            var again = new CloudLogProducer(storage, table, "tests", enableWcfLoggingHost: false);
            var history = again.ReadHistoricalLogData(start, null);
            Assert.Equal(3, history.Length);
            Assert.Equal("web", history.Single(d => d.Message == "posted").LogSource);
            var warned = history.Single(d => d.Message == "warned");
            Assert.Equal(LogEntryType.Warning, warned.Type);
            Assert.Equal("{\"id\":7}", warned.Payload);
            Assert.Equal("tests", warned.LogSource);
            Assert.Equal(LogEntryType.Error, history.Single(d => d.Message == "failed").Type);
            // A window that ends at start holds none of the three entries.
            Assert.Empty(again.ReadHistoricalLogData(start.AddMinutes(-10), start));
            again.Close();
        }
    }
}
