/*
 * Binds a JSON response that carries a single "addAccount" string.
 */
using Newtonsoft.Json;

namespace Common.Models.APIResult {
    public class GetAddDeviceResult {

        [JsonProperty("addAccount")]
        public string AddAccount { get; set; }
    }
}
