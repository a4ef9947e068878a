/*
 * Binds the JSON key "onlneDeviceNos" to a list of strings; the key text must match exactly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.Models.APIResult
{
    public class GetDeviceNosForOnline
    {
        [JsonProperty("onlneDeviceNos")]
        public List<string> onlneDeviceNos
        {
            get;
            set;
        }
    }
}
