using System;

namespace Norrelix.Log.Producer.WcfHost
{
    public class RequestHistoricalDataEventArgs : EventArgs
    {
        public string ClientId { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public int? MinutesFromNow { get; set; }
    }
}
