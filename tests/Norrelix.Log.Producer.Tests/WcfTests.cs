/*
 * Connects a duplex net.tcp viewer to the WCF host that an XmlLogProducer starts by default, and
 * checks live entries, history requests and the remote settings calls. Callbacks arrive on WCF
 * threads and are handed to the test thread through blocking collections.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using Norrelix.Log.Producer.Common;
using Norrelix.Log.Producer.WcfHost;
using Xunit;

namespace Norrelix.Log.Producer.Tests
{
    public class WcfTests
    {
        /// <summary>
        /// Multiple concurrency without the synchronization context lets callbacks run while the
        /// test thread is blocked waiting on a collection.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private class Viewer : IWcfMessageServiceCallback
        {
            public readonly BlockingCollection<LogData> Live = new BlockingCollection<LogData>();
            public readonly BlockingCollection<LogData[]> History = new BlockingCollection<LogData[]>();
            public void SendLogData(LogData data) => Live.Add(data);
            public bool ClientAlive() => true;
            public void ClientShutdown(string message) { }
            public void SendHistoricalData(LogData[] data) => History.Add(data);
        }

        private class HistoryRequester : WcfCoreService
        {
            /// <summary>
            /// Exposes the protected trigger so the test can raise a history request as if a client
            /// had asked for one.
            /// </summary>
            public void Request(RequestHistoricalDataEventArgs e) => OnRequestHistoricalDataEvent(e);
        }

        private static T Next<T>(BlockingCollection<T> received)
        {
            // Fails the test if no callback arrives within ten seconds.
            Assert.True(received.TryTake(out var item, 10000), "nothing received");
            return item;
        }

        [Fact]
        public void ViewerReceivesLiveEntriesHistoryAndChangesTheSettings()
        {
            var start = DateTime.UtcNow;
            var log = new XmlLogProducer(ProducerTests.TempFile());
            var viewer = new Viewer();
            var factory = new DuplexChannelFactory<IWcfCoreService>(new InstanceContext(viewer), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:14130/LogService");
            var client = new WcfExClientData { Type = ClientType.LogClient, SessionGuid = Guid.NewGuid().ToString() };
            IWcfCoreService service = null;
            // The host may not be listening yet, so creating the channel and connecting are
            // retried until the connect call returns true.
            Poll.Until(() =>
            {
                try
                {
                    service = factory.CreateChannel();
                    return service.ConnectToWcfService(client);
                }
                catch (Exception)
                {
                    return false;
                }
            });

            log.LogMessage(LogEntryType.Warning, "live", "");
            Assert.Equal("live", Next(viewer.Live).Message);

            var requester = new HistoryRequester();
            Poll.Until(() => log.ReadHistoricalLogData(start, null).Length == 1);
            // A separate service instance raises the request, and the reply still reaches the
            // viewer through its session Guid.
            requester.Request(new RequestHistoricalDataEventArgs { ClientId = client.SessionGuid, StartDateTime = start });
            Assert.Equal("live", Assert.Single(Next(viewer.History)).Message);
            // With no start time the request is refused: the viewer gets an empty history plus a
            // live notice.
            requester.Request(new RequestHistoricalDataEventArgs { ClientId = client.SessionGuid });
            Assert.Empty(Next(viewer.History));
            Assert.Equal("Illigal historical data request.", Next(viewer.Live).Message);

            // With the level raised to Error, the next live entry must be the error, because the
            // warning logged first is filtered out.
            service.ChangeLogLevel(LogEntryType.Error);
            Assert.Equal(LogEntryType.Error, service.GetCurrentLogLevel());
            log.LogMessage(LogEntryType.Warning, "below the new level", "");
            log.LogMessage(LogEntryType.Error, "error", "");
            Assert.Equal("error", Next(viewer.Live).Message);

            service.ChangeTime(false);
            Assert.False(service.IsCurrentLogTimeUtc());
            service.ChangeDebugOutput(false);
            Assert.False(service.IsDebugWriteLineEnabled());

            // Abort drops the channel without the closing handshake.
            factory.Abort();
            log.Close();
        }
    }
}
