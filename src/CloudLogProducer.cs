using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrelix.Log.Producer.Common;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

namespace Norrelix.Log.Producer
{
    public class CloudLogProducer : LogProducerCore
    {
        private const int Insertafter = 50;
        private readonly TableBatchOperation _batchOperation;
        private readonly CloudTable _cloudTable;
        private readonly Task _delayedWriter;
        private readonly object _writeLock = new object();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public CloudLogProducer(string storeageConnectionString, string tableName, string logSource, System.Net.IPEndPoint wcfEndPoint = null, bool enableWcfLoggingHost = true, LogEntryType minLogLevel = LogEntryType.Log, bool useUtcTime = true, bool alsoDebugWriteLine = true, string restEndPoint = "")
             : base(minLogLevel, useUtcTime, alsoDebugWriteLine, logSource, enableWcfLoggingHost, wcfEndPoint, restEndPoint)
        {
            var account = CloudStorageAccount.Parse(storeageConnectionString);
            var tableClient = account.CreateCloudTableClient();

            _cloudTable = tableClient.GetTableReference(tableName);
            _cloudTable.CreateIfNotExists();
            _batchOperation = new TableBatchOperation();

            _delayedWriter = new Task(() =>
            {
                while (true)
                {
                    Thread.Sleep(10000);
                    if (_cts.IsCancellationRequested)
                        return;

                    lock (_writeLock)
                    {
                        if (_batchOperation.Count > 0)
                        {
                            try
                            {
                                _cloudTable.ExecuteBatch(_batchOperation);
                            }
                            catch
                            {
                                // the failed batch is dropped below, so later batches still go
                            }
                            _batchOperation.Clear();
                        }
                    }
                }
            });

            _delayedWriter.Start();
        }

        public override LogData[] ReadHistoricalLogData(DateTime startTime, DateTime? endTime)
        {
            var query = new TableQuery<LogDataTableEntity>().Where(
                TableQuery.GenerateFilterConditionForDate(
                "Timestamp",
                QueryComparisons.GreaterThanOrEqual,
                new DateTimeOffset(startTime)));

            if (endTime != null)
            {
                query = new TableQuery<LogDataTableEntity>().Where(
                    TableQuery.CombineFilters(
                        TableQuery.GenerateFilterConditionForDate("Timestamp", QueryComparisons.GreaterThanOrEqual, new DateTimeOffset(startTime)), TableOperators.And,
                        TableQuery.GenerateFilterConditionForDate("Timestamp", QueryComparisons.LessThanOrEqual, new DateTimeOffset(endTime.Value))));
            }

            return _cloudTable?.ExecuteQuery(query).Select(
                e => new LogData
                {
                    TimeStamp = e.TimeStamp,
                    Message = e.Message,
                    Type = (LogEntryType)e.Type,
                    InternalDataLink = e.InternalDataLink,
                    InternalMessage = e.InternalMessage,
                    LogSource = e.LogSource,
                    Payload = e.Payload,
                }).ToArray() ?? base.ReadHistoricalLogData(startTime, endTime);
        }

        internal override void WriteLog(LogData data)
        {
            var logData = new LogDataTableEntity(data);
            lock (_writeLock)
            {
                // a batch holds one partition key, the entry's source
                if (_batchOperation.Count > 0 && _batchOperation[0].Entity.PartitionKey != logData.PartitionKey)
                {
                    try
                    {
                        _cloudTable.ExecuteBatch(_batchOperation);
                    }
                    finally
                    {
                        _batchOperation.Clear();
                    }
                }
                _batchOperation.Insert(logData);
                if (_batchOperation.Count >= Insertafter)
                {
                    try
                    {
                        _cloudTable.ExecuteBatch(_batchOperation);
                    }
                    finally
                    {
                        _batchOperation.Clear();
                    }
                }
            }
        }

        public override void Close()
        {
            base.Close();
            _cts.Cancel();

            lock (_writeLock)
            {
                if (_batchOperation.Count > 0)
                {
                    _cloudTable.ExecuteBatch(_batchOperation);
                }
            }
        }
    }

    /// <summary>
    /// A model class to store a log entry in azure table storage.
    /// </summary>
    public class LogDataTableEntity : TableEntity
    {
        private int _type;

        public LogDataTableEntity()
        {
        }

        public LogDataTableEntity(LogData data)
        {
            Payload = data.Payload;
            Timestamp = data.TimeStamp;
            PartitionKey = data.LogSource;
            RowKey = Guid.NewGuid().ToString();
            TimeStamp = data.TimeStamp;
            Message = data.Message;
            Type = (int)data.Type;
            InternalDataLink = data.InternalDataLink;
            InternalMessage = data.InternalMessage;
            LogSource = data.LogSource;
        }

        public string Payload { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }

        public int Type
        {
            get
            {
                return Enum.GetValues(typeof(LogEntryType)).Cast<int>().Any(x => x == _type) ? _type : (int)LogEntryType.Log;
            }
            set { _type = value; }
        }
        public long? InternalDataLink { get; set; }
        public string InternalMessage { get; set; }
        public string LogSource { get; set; }
    }
}
