/*
 * Web API endpoints that pass a LogData entry on to Logging.Log.LogMessage. The entry comes either
 * from a JSON string in the request or from a posted body.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Norrelix.Log.Producer.Common;
using Norrelix.Log.Producer.WcfHost;
using Norrelix.Serialize;

namespace Norrelix.Log.Producer.Controllers
{
    public class LogDataController : ApiController 
    {
        /// <summary>
        /// The separate source argument is used in place of the LogSource carried in the JSON
        /// payload.
        /// </summary>
        public void Get(string data, string source)
        {
            var logData = NorrelixDeserialize.FromJson<LogData>(data);

            Logging.Log.LogMessage(logData.Type, logData.Message, logData.InternalMessage, logData.InternalDataLink, source, logData.Payload);
        }

        public void Post(LogData data)
        {
            Logging.Log.LogMessage(data.Type, data.Message, data.InternalMessage, data.InternalDataLink, data.LogSource, data.Payload);
        }
    }
}
