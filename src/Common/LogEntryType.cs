namespace Norrelix.Log.Producer.Common
{
    /// <summary>
    /// The type of a log entry, with the values of System.Diagnostics.EventLogEntryType.
    /// The lower the value, the more severe the entry.
    /// </summary>
    public enum LogEntryType
    {
        Error = 1,
        Warning = 2,
        Log = 4
    }
}
