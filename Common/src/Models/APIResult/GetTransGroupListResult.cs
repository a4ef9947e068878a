/*
 * Binds a paged list of groups. Each group carries an id, a name, a numeric model and status, a
 * virtual device number and two device counts. These fields match the top level of
 * GetTransGroupResult, which adds the device details.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.Models.APIResult 
{
    public class GetTransGroupListResult {

        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("list")]
        public GetTransGroupListResultGroup[] List { get; set; }

    }

    public class GetTransGroupListResultGroup {

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("model")]
        public long Model { get; set; }

        [JsonProperty("virtualDeviceNo")]
        public string VirtualDeviceNo { get; set; }

        [JsonProperty("status")]
        public long Status { get; set; }

        [JsonProperty("deviceIdsCount")]
        public long DeviceIdsCount { get; set; }

        [JsonProperty("pariDeviceIdsCount")]
        public long PariDeviceIdsCount { get; set; }

    }
}
