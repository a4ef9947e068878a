/*
 * Maps a JSON message with an integer "version", a string "f" and a payload "c" that may be any
 * JSON object or array.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Models.APIResult {
    public class AppMqttMessage {

        [JsonProperty("version")]
        public int          Version     { get; set; }

        [JsonProperty("f")]
        public string       F           { get; set; }

        [JsonProperty("c")]
        public JContainer   C           { get; set; }
    }
}
