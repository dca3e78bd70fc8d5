using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.SelfHost;
using Norrelix.Log.Producer.Common;
using Norrelix.Log.Producer.WcfHost;

namespace Norrelix.Log.Producer
{
    public abstract class LogProducerCore : LogProducer, IDisposable
    {
        private readonly AutoResetEvent _autoEvent = new AutoResetEvent(false); 
        private readonly object _lock = new object();
        private readonly Queue<LogData> _queue = new Queue<LogData>();

        private readonly AutoResetEvent _wcfAutoResetEvent = new AutoResetEvent(false); 
        private readonly object _wcfLock = new object();
        private readonly Queue<LogData> _wcfQueue = new Queue<LogData>();

        private readonly string _restEndPoint;
        private readonly System.Net.IPEndPoint _wcfEndPoint;
        private bool _enableWcfLoggingHost;
        private HttpSelfHostServer _httpSelfHostServer;
        private bool _isDisposing;
        private bool _running = true;
        private WcfHostCore _wcfHost;
        private readonly Task _writer;

        protected LogProducerCore(LogEntryType minLogLevel = LogEntryType.Log, bool useUtcTime = true, bool alsoDebugWriteLine = false, string logSource = "", bool enableWcfLoggingHost = true, System.Net.IPEndPoint wcfEndPoint = null, string restEndPoint = "")
            : base(minLogLevel, useUtcTime, alsoDebugWriteLine, logSource)
        {
            _enableWcfLoggingHost = enableWcfLoggingHost;
            _wcfEndPoint = wcfEndPoint;
            _restEndPoint = restEndPoint;

            if (!string.IsNullOrEmpty(_restEndPoint))
            {
                Task.Factory.StartNew(() =>
                {
                    var config = new HttpSelfHostConfiguration(_restEndPoint);
                    config.Routes.MapHttpRoute(name: "DefaultApi", routeTemplate: "lapi/{controller}/{id}", defaults: new { id = RouteParameter.Optional });
                    _httpSelfHostServer = new HttpSelfHostServer(config);
                    _httpSelfHostServer.OpenAsync().Wait();
                });
            }

            _writer = Task.Factory.StartNew(() =>
            {
                do
                {
                    _autoEvent.WaitOne();
                    while (_queue.Count > 0)
                    {
                        lock (_lock)
                        {
                            var data = _queue.Dequeue();
                            try
                            {
                                WriteLog(data);
                            }
                            catch
                            {
                                // a failed entry doesn't stop the writer
                            }
                        }
                    }
                } while (_running);
            });

            if (_enableWcfLoggingHost)
            {
                Task.Factory.StartNew(() =>
                {
                    _wcfHost = new WcfHostCore();

                    _enableWcfLoggingHost = _wcfHost.Start(_wcfEndPoint);
                    
                    if (_enableWcfLoggingHost)
                    {
                        WcfCoreService.RequestHistoricalDataEvent += WcfCoreService_RequestHistoricalDataEvent;
                        
                        while (_running)
                        {
                            _wcfAutoResetEvent.WaitOne();
                            while (_wcfQueue.Count > 0)
                            {
                                lock (_wcfLock)
                                {
                                    var data = _wcfQueue.Dequeue();
                                    WcfCoreService.SendLogDataToAll(data);
                                }
                            }
                        }
                    }
                });
            }
        }

        internal abstract void WriteLog(LogData data);

        public new void Dispose()
        {
            base.Dispose();
            if (_isDisposing)
                return;

            _httpSelfHostServer?.CloseAsync().Wait();
            
            _isDisposing = true;
            _running = false;
            _autoEvent.Set();
            Task.WaitAny(_writer);
            _wcfAutoResetEvent.Set();
            WcfCoreService.RequestHistoricalDataEvent -= WcfCoreService_RequestHistoricalDataEvent;
            _wcfHost?.Stop();
        }

        public override LogData LogMessage(LogEntryType type, string message, string internalMessage, long? internalDataLink, string source, string jsonObject)
        {
            var data = base.LogMessage(type, message, internalMessage, internalDataLink, source, jsonObject);
            if (data != null)
                QueueData(data);
            return data;
        }

        public void CloseLog()
        {
            Dispose();
        }

        private void WcfCoreService_RequestHistoricalDataEvent(object sender, RequestHistoricalDataEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                DateTime startDateTime = DateTime.Now;
                DateTime? endDateTime = null;

                if (e.MinutesFromNow != null)
                    startDateTime = UseUtcTime ? DateTime.UtcNow.AddMinutes(e.MinutesFromNow.Value * -1) : DateTime.Now.AddMinutes(e.MinutesFromNow.Value * -1);
                else if (e.StartDateTime != null)
                {
                    startDateTime = e.StartDateTime.Value;
                    endDateTime = e.EndDateTime;
                }
                else
                {
                    base.LogMessage(LogEntryType.Warning, "Illigal historical data request.", "");
                    WcfCoreService.HistoricalData(e.ClientId, new LogData[0]);
                    return;
                }

                WcfCoreService.HistoricalData(e.ClientId, ReadHistoricalLogData(startDateTime, endDateTime));
            });
        }

        public virtual LogData[] ReadHistoricalLogData(DateTime startTime, DateTime? endTime)
        {
            return new LogData[0];
        }

        private void QueueData(LogData data)
        {
            lock (_lock)
            {
                _queue.Enqueue(data);
                _autoEvent.Set();
            }

            if (_enableWcfLoggingHost)
            {
                lock (_wcfLock)
                {
                    _wcfQueue.Enqueue(data);
                    _wcfAutoResetEvent.Set();
                }
            }
        }
    }
}
