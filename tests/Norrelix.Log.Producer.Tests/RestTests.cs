/*
 * Starts an XmlLogProducer with a REST endpoint on port 9001 and checks that a GET carrying a JSON
 * entry in its query and a JSON POST both end up in that producer's history with their fields.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Norrelix.Log.Producer.Common;
using Xunit;

namespace Norrelix.Log.Producer.Tests
{
    public class RestTests
    {
        [Fact]
        public void GetAndPostLogTheirEntryThroughTheRunningProducer()
        {
            const string url = "http://localhost:9001/lapi/LogData";
            var start = DateTime.UtcNow;
            var log = new XmlLogProducer(ProducerTests.TempFile(), enableWcfLogging: false, restEndPoint: "http://localhost:9001");
            // Type 2 is Warning; Payload is itself a JSON string, escaped inside the entry.
            var entry = "{\"Type\":2,\"Message\":\"from get\",\"InternalMessage\":\"inner\",\"Payload\":\"{\\\"id\\\":7}\"}";
            using (var http = new HttpClient())
            {
                // The listener may not be up yet: a refused connection surfaces from Result as an
                // AggregateException, so the GET is retried until it succeeds.
                Poll.Until(() =>
                {
                    try
                    {
                        // The source parameter becomes the entry's LogSource.
                        return http.GetAsync(url + "?data=" + Uri.EscapeDataString(entry) + "&source=web").Result.IsSuccessStatusCode;
                    }
                    catch (AggregateException)
                    {
                        return false;
                    }
                });
                var posted = "{\"Type\":1,\"Message\":\"from post\",\"LogSource\":\"poster\",\"Payload\":\"p\"}";
                Assert.True(http.PostAsync(url, new StringContent(posted, Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
            }

            // The entries may reach the history after the HTTP replies, so the test polls until
            // both are there.
            Poll.Until(() => log.ReadHistoricalLogData(start, null).Length == 2);
            var history = log.ReadHistoricalLogData(start, null);
            var got = history.Single(d => d.Message == "from get");
            Assert.Equal(LogEntryType.Warning, got.Type);
            Assert.Equal("inner", got.InternalMessage);
            Assert.Equal("{\"id\":7}", got.Payload);
            Assert.Equal("web", got.LogSource);
            var post = history.Single(d => d.Message == "from post");
            Assert.Equal(LogEntryType.Error, post.Type);
            Assert.Equal("p", post.Payload);
            Assert.Equal("poster", post.LogSource);
            log.Close();
        }
    }
}
