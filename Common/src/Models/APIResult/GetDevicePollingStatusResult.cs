/*
 * Binds a response whose only mapped field is the "pollingStatus" integer.
 */
using Newtonsoft.Json;

namespace Common.Models.APIResult
{
    public class GetDevicePollingStatusResult
    {
        [JsonProperty("pollingStatus")]
        public int PollingStatus
        {
            get;
            set;
        }
    }
}
