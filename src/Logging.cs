namespace Norrelix.Log.Producer
{
    /// <summary>
    /// The running producer, which the WCF service and the REST controller log through.
    /// </summary>
    public static class Logging
    {
        public static LogProducer Log { get; set; }
    }
}
