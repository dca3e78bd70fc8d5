using System;
using System.ServiceModel;
using Norrelix.Log.Producer.Common;

namespace Norrelix.Log.Producer.WcfHost
{
    /// <summary>
    /// Contractclass für den WCFTCPMessageService
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required , CallbackContract = typeof(IWcfMessageServiceCallback))]
    public interface IWcfCoreService
    {

        /// <summary>
        /// Registers the calling session's callback channel. Historical-data requests from sessions
        /// that have not connected are silently ignored.
        /// </summary>
        [OperationContract]
        bool ConnectToWcfService(WcfExClientData client);


        /// <summary>
        /// True when the caller's callback channel is currently registered.
        /// </summary>
        [OperationContract]
        bool CheckWcfServiceStatus();

        [OperationContract]
        bool DisconnectFromWcfService();

        /// <summary>
        ///  Ruft alle Daten in einem gewissen Datumsbereich ab
        /// </summary>
        /// <param name="fromDateTime">Startdatum</param>
        /// <param name="toDateTime">enddatum (optional)</param>
        [OperationContract] 
        void RequestHistoricalData(DateTime fromDateTime, DateTime? toDateTime);

        /// <summary>
        ///  Ruft alle Daten der letzten X minuten ab
        /// </summary>
        /// <param name="minutesFromNow">Minuten in die Vergangenheit</param>
        [OperationContract]
        void RequestHistoricalDataMinutes(int minutesFromNow);

        /// <summary>
        /// The time mode, log level and debug output are settings on the shared logger, so changing
        /// them affects every client.
        /// </summary>
        [OperationContract]
        bool IsCurrentLogTimeUtc();

        [OperationContract]
        void ChangeTime(bool useUtc);

        [OperationContract]
        void ChangeLogLevel(LogEntryType level);

        [OperationContract]
        LogEntryType GetCurrentLogLevel();

        [OperationContract]
        void ChangeDebugOutput(bool enableDebugWriteLine);

        [OperationContract]
        bool IsDebugWriteLineEnabled();

    }

    /// <summary>
    /// One-way operations return without waiting for the client. ClientAlive is two-way, so the
    /// service's liveness check gets either an answer or an exception. Both a false answer and an
    /// exception remove the client.
    /// </summary>
    public interface IWcfMessageServiceCallback
    {
        /// <summary>
        /// Sends a Log
        /// </summary>
        /// <param name="data"></param>
        [OperationContract( IsOneWay = true)]
        void SendLogData(LogData data);

        [OperationContract(IsOneWay = false)]
        bool ClientAlive();

        [OperationContract(IsOneWay = true)]
        void ClientShutdown(string message);

        /// <summary>
        /// Sendet historische Log Daten
        /// </summary>
        /// <param name="data"></param>
        [OperationContract(IsOneWay = true) ]
        void SendHistoricalData(LogData[] data);
    }
}
