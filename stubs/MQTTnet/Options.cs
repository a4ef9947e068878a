// Stand-in exposing the MQTTnet 3.x surface over MQTTnet 5: client options and their builder.
extern alias MQTTnet5;
using System;
using V5 = MQTTnet5::MQTTnet;

namespace MQTTnet.Client.Options
{
	public interface IMqttClientOptions
	{
	}

	internal sealed class MqttClientOptions : IMqttClientOptions
	{
		internal MqttClientOptions(V5.MqttClientOptions options)
		{
			Options = options;
		}

		internal V5.MqttClientOptions Options { get; }
	}

	/// <summary>
	/// Builds MQTTnet 5 options with the 3.x defaults: MQTT 3.1.1 and a 10 second timeout.
	/// </summary>
	public class MqttClientOptionsBuilder
	{
		private readonly V5.MqttClientOptionsBuilder builder = new V5.MqttClientOptionsBuilder()
			.WithProtocolVersion(MQTTnet5::MQTTnet.Formatter.MqttProtocolVersion.V311)
			.WithTimeout(TimeSpan.FromSeconds(10));

		public MqttClientOptionsBuilder WithClientId(string value)
		{
			builder.WithClientId(value);
			return this;
		}

		public MqttClientOptionsBuilder WithCredentials(string username, string password)
		{
			builder.WithCredentials(username, password);
			return this;
		}

		public MqttClientOptionsBuilder WithTcpServer(string server, int? port = null)
		{
			builder.WithTcpServer(server, port);
			return this;
		}

		public MqttClientOptionsBuilder WithCleanSession(bool value = true)
		{
			builder.WithCleanSession(value);
			return this;
		}

		public IMqttClientOptions Build()
		{
			return new MqttClientOptions(builder.Build());
		}
	}
}
