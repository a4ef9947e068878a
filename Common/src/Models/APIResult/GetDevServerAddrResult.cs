/*
 * Binds a response that holds a "url" string and a "deviceNos" string array.
 */
using Newtonsoft.Json;

namespace Common.Models.APIResult 
{
    public class GetDevServerAddrResult {

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("deviceNos")]
        public string[] DeviceNos { get; set; }

    }
}
