/*
 * Binds a "device" object with its online status, serial port limit, template id and protocol
 * flag. The two remaining classes declare no members.
 */
using Newtonsoft.Json;

namespace Common.Models.APIResult 
{
    public class GetDeviceResult {

        [JsonProperty("device")]
        public Device Device { get; set; }

    }

    public class Device {

        [JsonProperty("onlineStatus")]
        public int OnlineStatus { get; set; }

        [JsonProperty("serialPortLimit")]
        public int SerialPortLimit { get; set; }
        
        /// <summary>
        /// Nullable, so a missing or null templateId stays null rather than becoming 0.
        /// </summary>
        [JsonProperty("templateId")]
        public long? TemplateId { get; set; }
        
        [JsonProperty("isTransProtocol")]
        public long IsTransProtocol { get; set; }
        
    }

    public class GetDeviceResult_DeviceStatus {
    }

    public class DeviceSlave {
    }
}
