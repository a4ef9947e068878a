/*
 * JSON model with two string fields read from the single-letter keys "c" and "r".
 */
using Newtonsoft.Json;

namespace Common.Models.APIResult
{

    public class MqttA_ATResult
    {
        //{"c":"crt","r":""}
        [JsonProperty("c")]
        public string C { get; set; }
        [JsonProperty("r")]
        public string R { get; set; }
    }
}
