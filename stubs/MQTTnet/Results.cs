// Stand-in exposing the MQTTnet 3.x surface over MQTTnet 5: handler interfaces, event args,
// operation options and results. The code reads no member of the results.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MQTTnet.Client.Connecting
{
	public interface IMqttClientConnectedHandler
	{
		Task HandleConnectedAsync(MqttClientConnectedEventArgs eventArgs);
	}

	public class MqttClientConnectedEventArgs : System.EventArgs
	{
	}

	public class MqttClientConnectResult
	{
	}
}

namespace MQTTnet.Client.Disconnecting
{
	public interface IMqttClientDisconnectedHandler
	{
		Task HandleDisconnectedAsync(MqttClientDisconnectedEventArgs eventArgs);
	}

	/// <summary>
	/// These event args carry no data in this stub, unlike MQTTnet 3.x, whose disconnected event
	/// args report whether the client was connected and the exception that ended the connection.
	/// </summary>
	public class MqttClientDisconnectedEventArgs : System.EventArgs
	{
	}

	public class MqttClientDisconnectOptions
	{
	}
}

namespace MQTTnet.Client.Receiving
{
	public interface IMqttApplicationMessageReceivedHandler
	{
		Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs);
	}
}

namespace MQTTnet.Client.Publishing
{
	public class MqttClientPublishResult
	{
	}
}

namespace MQTTnet.Client.Subscribing
{
	public class MqttClientSubscribeOptions
	{
		public List<MqttTopicFilter> TopicFilters { get; set; } = new List<MqttTopicFilter>();
	}

	public class MqttClientSubscribeResult
	{
	}
}

namespace MQTTnet.Client.Unsubscribing
{
	public class MqttClientUnsubscribeOptions
	{
		public List<string> TopicFilters { get; set; } = new List<string>();
	}

	public class MqttClientUnsubscribeResult
	{
	}
}

namespace MQTTnet.Client.ExtendedAuthenticationExchange
{
	public class MqttExtendedAuthenticationExchangeData
	{
	}
}
