/*
 * Binds one virtual device entry as four strings: devid, name, sn and mac. GetAllDeviceList joins
 * these entries to listed devices by Sn.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Models.APIResult 
{
    public class GetVirtualDeviceListData 
    {
        [JsonProperty("devid")]
        public string   Devid   { get; set; }

        [JsonProperty("name")]
        public string   Name    { get; set; }

        [JsonProperty("sn")]
        public string   Sn      { get; set; }

        [JsonProperty("mac")]
        public string   Mac     { get; set; }
    }
}
