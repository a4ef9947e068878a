/*
 * Binds a single group with the same summary fields as a list entry, plus details of its devices.
 * DeviceIdsInfo is a paged object with its own total and list, while PariDeviceIdsInfo is a bare
 * array.
 */
using System.Collections.Generic;
using Common.Models.APIResult;
using Newtonsoft.Json;

namespace Common.Models.APIResult 
{
    public class GetTransGroupResult {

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

        /// <summary>
        /// Its list reuses the entry type that holds deviceNo and deviceName, the same type that
        /// PariDeviceIdsInfo uses.
        /// </summary>
        [JsonProperty("deviceIdsInfo")]
        public GetTransGroupResultDeviceIdsInfo DeviceIdsInfo { get; set; }

        [JsonProperty("pariDeviceIdsInfo")]
        public GetTransGroupResultPariDeviceIdsInfo[] PariDeviceIdsInfo { get; set; }

    }

    public class GetTransGroupResultDeviceIdsInfo {

        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("list")]
        public GetTransGroupResultPariDeviceIdsInfo[] List { get; set; }

    }

    public class GetTransGroupResultPariDeviceIdsInfo {

        [JsonProperty("deviceNo")]
        public string DeviceNo { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

    }
}
