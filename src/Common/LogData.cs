/*
 * A single log entry as producers build it and as WCF viewers, REST callers and history readers
 * exchange it; every property is a DataMember, so the data contract serializer carries all seven.
 */
using System;
using System.Runtime.Serialization;

namespace Norrelix.Log.Producer.Common
{
    [DataContract]
    public class LogData
    {
        [DataMember]
        public DateTime TimeStamp { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public LogEntryType Type { get; set; }
        [DataMember]
        public long? InternalDataLink { get; set; }
        [DataMember]
        public string InternalMessage { get; set; }
        [DataMember]
        public string LogSource { get; set; }
        [DataMember]
        public string Payload { get; set; }
    }
}
