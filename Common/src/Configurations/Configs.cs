using Serilog.Events;
using System.Collections.Generic;

namespace Common.Configurations
{
    /// <summary>urls.json: roots of the cloud APIs; empty means the built-in address.</summary>
    public class UrlsConfig
    {
        public string CloudAPI { get; set; }
        public string CertAPI { get; set; }
    }

    /// <summary>proxy.json: the HTTP proxy of the cloud APIs.</summary>
    public class ProxyConfig
    {
        public bool? ProxyEnable { get; set; }
        public string Http { get; set; }
    }

    /// <summary>config.json: the language, "en" or "zh-CN".</summary>
    public class InternalConfig
    {
        public string Lang { get; set; }
    }

    /// <summary>logging.json: the lowest level written for each log group.</summary>
    public class LoggingConfig
    {
        public Dictionary<string, LogEventLevel> FilterGroups { get; set; }
    }

    /// <summary>rpcport.json: where the service's gRPC server listens.</summary>
    public class RpcPortConfig
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; }
    }

    /// <summary>mqtt.json: the cloud MQTT broker, as mqtt://host:port.</summary>
    public class MqttConfig
    {
        public string Url { get; set; }
    }
}
