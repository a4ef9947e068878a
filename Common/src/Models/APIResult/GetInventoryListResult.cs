/*
 * Declares two classes with no members, and DeviceStatus, which binds only a "version" string.
 */
using System;
using Newtonsoft.Json;

namespace Common.Models.APIResult {
    public class ConfigurationDto {
    }

    public class Tag
    {
    }

    public class DeviceStatus
    {
        public DeviceStatus() : base()
        {
        }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
