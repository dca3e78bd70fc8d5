/*
 * Runs a single-instance duplex WCF service that keeps a static map from client descriptors to
 * their callback channels. Clients register with ConnectToWcfService, and a background loop pings
 * every registered callback every five seconds, dropping those that fail or answer false. Requests
 * for historical data are turned into a static event that carries the caller's SessionGuid. Static
 * HistoricalData then uses that same key to find the callback and deliver the results.
 * SendLogDataToAll pushes live entries to LogClient-type clients, and the remaining operations
 * read or set settings on the shared LogProducerCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Norrelix.Log.Producer.Common;

namespace Norrelix.Log.Producer.WcfHost
{
    /// <summary>
    /// Contractklasse für den WCFTcpMessageService
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WcfCoreService : IWcfCoreService
    {
        /// <summary>
        /// The property casts the global Logging.Log on each access, so every settings operation
        /// below acts on that one shared logger instance.
        /// </summary>
        public LogProducerCore Log => (LogProducerCore)Logging.Log;

        private readonly System.Threading.CancellationTokenSource _cts = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// initialisierung des service
        /// </summary>
        public WcfCoreService()
        {

            Task.Factory.StartNew(() =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    // The loop copies the map under the lock and calls ClientAlive outside it. A
                    // slow or hanging client therefore blocks only this loop, not registration or
                    // broadcasting.
                    var clientsToRemove = new List<WcfExClientData>();


                    System.Threading.Thread.Sleep(5000);

                    KeyValuePair<WcfExClientData, IWcfMessageServiceCallback>[] clients;
                    lock (CallbackListLock)
                        clients = CallbackList.ToArray();

                    foreach (var v in clients)
                    {
                        var isAlive = false;
                        try
                        {
                            // Any exception from the channel leaves isAlive false, so an
                            // unreachable client is removed just like one that answers false.
                            isAlive = v.Value.ClientAlive();
                        }
                        catch
                        {
                            //unavailable error
                        }

                        if (!isAlive)
                        {
                            clientsToRemove.Add(v.Key);
                        }
                    }

                    lock (CallbackListLock)
                    {
                        foreach (var c in clientsToRemove)
                        {
                            CallbackList.Remove(c);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// WcfExClientData does not override Equals or GetHashCode, so dictionary keys compare by
        /// reference. Methods look clients up by SessionGuid or by callback instead.
        /// </summary>
        public static Dictionary<WcfExClientData, IWcfMessageServiceCallback> CallbackList = new Dictionary<WcfExClientData, IWcfMessageServiceCallback>();
        readonly static object CallbackListLock = new object();



        ///<inheritdoc />
        public bool ConnectToWcfService(WcfExClientData client)
        {
            var registeredUser = OperationContext.Current.GetCallbackChannel<IWcfMessageServiceCallback>();

            lock (CallbackListLock)
            {
                // Duplicates are detected by SessionGuid, not by key identity. A second connect
                // with the same SessionGuid keeps the first registration but still returns true.
                if (!CallbackList.Any(e => e.Key.SessionGuid == client.SessionGuid))
                    CallbackList.Add(client, registeredUser);
            }

            return true;
        }

       
        ///<inheritdoc />
        public bool CheckWcfServiceStatus()
        {
            var registeredUser = OperationContext.Current.GetCallbackChannel<IWcfMessageServiceCallback>();
            lock (CallbackListLock)
                return CallbackList.ContainsValue(registeredUser);
        }

        ///<inheritdoc />
        public bool DisconnectFromWcfService()
        {
            var registeredUser = OperationContext.Current.GetCallbackChannel<IWcfMessageServiceCallback>();
            lock (CallbackListLock)
            {
                if (!CallbackList.ContainsValue(registeredUser))
                    return false;
                // The client is located by comparing callback channel references, because the
                // caller only knows its own channel, not its key object.
                var client = CallbackList.FirstOrDefault(e => e.Value == registeredUser).Key;
                CallbackList.Remove(client);
                return true;
            }
        }


        public static event EventHandler<RequestHistoricalDataEventArgs> RequestHistoricalDataEvent;
        protected virtual void OnRequestHistoricalDataEvent(RequestHistoricalDataEventArgs eventData)
        {
            RequestHistoricalDataEvent?.Invoke(this, eventData);
        }

        ///<inheritdoc />
        public void RequestHistoricalData(DateTime fromDateTime, DateTime? toDateTime)
        {


            var registeredUser = OperationContext.Current.GetCallbackChannel<IWcfMessageServiceCallback>();
            WcfExClientData client;
            lock (CallbackListLock)
            {
                if (!CallbackList.ContainsValue(registeredUser))
                    return;
                // Only the SessionGuid leaves this method. Event handlers must pass it back as the
                // key to HistoricalData for the results to reach this caller.
                client = CallbackList.FirstOrDefault(e => e.Value == registeredUser).Key;
            }
            OnRequestHistoricalDataEvent(new RequestHistoricalDataEventArgs()
            {
                ClientId=client.SessionGuid,
                StartDateTime = fromDateTime,
                EndDateTime = toDateTime
            });
        }

        ///<inheritdoc />
        public void RequestHistoricalDataMinutes(int minutesFromNow)
        {

            var registeredUser = OperationContext.Current.GetCallbackChannel<IWcfMessageServiceCallback>();
            WcfExClientData client;
            lock (CallbackListLock)
            {
                if (!CallbackList.ContainsValue(registeredUser))
                    return;
                client = CallbackList.FirstOrDefault(e => e.Value == registeredUser).Key;
            }
            OnRequestHistoricalDataEvent(new RequestHistoricalDataEventArgs()
            {
                ClientId = client.SessionGuid,
                MinutesFromNow = minutesFromNow
            });
        }

        /// <summary>
        /// The method selects only LogClient entries and takes a snapshot under the lock. It then
        /// sends outside the lock, and a client whose send throws is removed from the map.
        /// </summary>
        public static void SendLogDataToAll(LogData data)
        {
            if (CallbackList != null)
            {
                List<KeyValuePair<WcfExClientData, IWcfMessageServiceCallback>> clients;
                lock (CallbackListLock)
                    clients = CallbackList.Where(k => k.Key.Type == ClientType.LogClient).ToList();
                foreach (var callback in clients)
                {
                    try
                    {
                        callback.Value.SendLogData(data);
                    }
                    catch
                    {
                        lock (CallbackListLock)
                            CallbackList.Remove(callback.Key);
                    }
                }
            }
        }

        

        readonly static object SendHistoricalLock = new object();
        /// <summary>
        /// Calls are serialized by SendHistoricalLock, so only one historical batch is sent at a
        /// time. If no SessionGuid matches, FirstOrDefault yields a null callback and the catch
        /// swallows the resulting exception, so nothing is sent.
        /// </summary>
        public static void HistoricalData(string key, LogData[] data)
        {
            lock (SendHistoricalLock)
            {
                if (CallbackList != null)
                {
                    try
                    {
                        IWcfMessageServiceCallback callback;
                        lock (CallbackListLock)
                            callback = CallbackList.FirstOrDefault(k => k.Key.SessionGuid == key).Value;
                        callback.SendHistoricalData(data);
                    }
                    catch
                    {
                    }
                }
            }
        }

        ///<inheritdoc />
        public bool IsCurrentLogTimeUtc()
        {
            return Log.UseUtcTime;
        }

        ///<inheritdoc />
        public void ChangeTime(bool useUtc)
        {
            Log.UseUtcTime = useUtc;
        }

        ///<inheritdoc />
        public void ChangeLogLevel(LogEntryType level)
        {
            Log.MinLogLevel = level;
        }

        ///<inheritdoc />
        public LogEntryType GetCurrentLogLevel()
        {
            return Log.MinLogLevel;
        }

        ///<inheritdoc />
        public void ChangeDebugOutput(bool enableDebugWriteLine)
        {
            Log.AlsoDebugWriteLine = enableDebugWriteLine;
        }

        ///<inheritdoc />
        public bool IsDebugWriteLineEnabled()
        {
            return Log.AlsoDebugWriteLine;
        }
    }

    /// <summary>
    /// Describes one connected client; only the DataMember properties cross the WCF boundary.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class WcfExClientData
    {
        [System.Runtime.Serialization.DataMember]
        public ClientType Type { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int InternalId { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string HostName { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string SessionGuid { get; set; }
        /// <summary>
        /// For example, a LogClient on host srv1 with InternalId 7 gives "LogClient - srv1/7",
        /// while a WebOrCloud client gives "WebOrCloud - srv1".
        /// </summary>
        public override string ToString()
        {
            var basicData = Type + " - " + HostName;
            if (Type == ClientType.LogClient)
                basicData += "/" + InternalId;
            return basicData;
        }
    }

    public enum ClientType
    {
        /// <summary>
        /// Only this type receives live entries from SendLogDataToAll; all types can request
        /// historical data.
        /// </summary>
        LogClient,
        WebOrCloud,
        HostedService
    }
}
