/*
 * JSON model with the same "f", "c", "e" and "i" keys as MqttMessage, except that "c" is read as a
 * list of JSON containers, so that key must hold a JSON array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Common.Models.APIResult
{
    //{
    //"f":"pub_type_dev_data_files",
    //"c":{"obj":[
    //   {"14943DA11053A4117900":[
    //     {"T":1628653784,"I":25,"S":12}
    //    ]}]},"i":"202105012356123"
    //}
    public class MqttCorrectMessage
    {
        [JsonProperty("f")]
        public string F { get; set; }
        [JsonProperty("c")]
        public List<JContainer> C { get; set; }
        [JsonProperty("e")]
        public long E { get; set; }
        [JsonProperty("i")]
        public string I { get; set; }
    }
}
