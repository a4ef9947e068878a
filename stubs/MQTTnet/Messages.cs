// Stand-in exposing the MQTTnet 3.x surface over MQTTnet 5: messages, topic filters, QoS.
using MQTTnet.Protocol;

namespace MQTTnet
{
	public class MqttApplicationMessage
	{
		public string Topic { get; set; }

		public byte[] Payload { get; set; }
	}

	public class MqttApplicationMessageReceivedEventArgs : System.EventArgs
	{
		public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage)
		{
			ApplicationMessage = applicationMessage;
		}

		public MqttApplicationMessage ApplicationMessage { get; }
	}

	public class MqttTopicFilter
	{
		public string Topic { get; set; }

		public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; } = MqttQualityOfServiceLevel.AtMostOnce;
	}
}

namespace MQTTnet.Protocol
{
	public enum MqttQualityOfServiceLevel
	{
		AtMostOnce = 0,
		AtLeastOnce = 1,
		ExactlyOnce = 2
	}
}

namespace MQTTnet.Server
{
	// The code imports this namespace but uses nothing from it.
	internal static class ServerNamespace
	{
	}
}
