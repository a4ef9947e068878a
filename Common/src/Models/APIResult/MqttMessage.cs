/*
 * JSON message model with keys "f", "c", "e" and "i"; "c" is kept as an untyped JSON object or
 * array for later inspection, and a missing "e" reads as 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Models.APIResult
{
    //{
    //"f":"pub_type_dev_data_files",
    //"c":{"obj":[
    //   {"14943DA11053A4117900":[
    //     {"T":1628653784,"I":25,"S":12}
    //    ]}]},"i":"202105012356123"
    //}
    public class MqttMessage
    {
        [JsonProperty("f")]
        public string F { get; set; }
        [JsonProperty("c")]
        public JContainer C { get; set; }
        [JsonProperty("e")]
        public long E { get; set; }
        [JsonProperty("i")]
        public string I { get; set; }
    }
}
