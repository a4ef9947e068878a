// Stand-in exposing the MQTTnet 3.x surface over MQTTnet 5: the client, its factory and the
// extension methods the code calls. All the MQTT work is done by an MQTTnet 5 client.
extern alias MQTTnet5;
using System;
using System.Buffers;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.ExtendedAuthenticationExchange;
using MQTTnet.Client.Options;
using MQTTnet.Client.Publishing;
using MQTTnet.Client.Receiving;
using MQTTnet.Client.Subscribing;
using MQTTnet.Client.Unsubscribing;
using V5 = MQTTnet5::MQTTnet;

namespace MQTTnet
{
	public class MqttFactory
	{
		public IMqttClient CreateMqttClient()
		{
			return new MqttClientAdapter(new V5.MqttClientFactory().CreateMqttClient());
		}
	}

	/// <summary>
	/// Passes each call on to the MQTTnet 5 client and raises its events through the 3.x handler
	/// objects, which are kept as set so their getters return the same objects.
	/// </summary>
	internal sealed class MqttClientAdapter : IMqttClient
	{
		private readonly V5.IMqttClient client;
		private IMqttClientOptions options;

		public MqttClientAdapter(V5.IMqttClient client)
		{
			this.client = client;
			// The 3.x handlers get new, empty event args, so the connect result and the disconnect
			// reason are not passed on.
			client.ConnectedAsync += e => ConnectedHandler?.HandleConnectedAsync(new MqttClientConnectedEventArgs()) ?? Task.CompletedTask;
			client.DisconnectedAsync += e => DisconnectedHandler?.HandleDisconnectedAsync(new MqttClientDisconnectedEventArgs()) ?? Task.CompletedTask;
			client.ApplicationMessageReceivedAsync += e =>
			{
				var handler = ApplicationMessageReceivedHandler;
				if (handler == null)
					return Task.CompletedTask;
				// Only the topic and payload are copied; the QoS, the retain flag and the other
				// properties of the received message are dropped.
				var message = new MqttApplicationMessage { Topic = e.ApplicationMessage.Topic, Payload = e.ApplicationMessage.Payload.ToArray() };
				return handler.HandleApplicationMessageReceivedAsync(new MqttApplicationMessageReceivedEventArgs(message));
			};
		}

		public bool IsConnected => client.IsConnected;

		public IMqttClientOptions Options => options;

		public IMqttClientConnectedHandler ConnectedHandler { get; set; }

		public IMqttClientDisconnectedHandler DisconnectedHandler { get; set; }

		public IMqttApplicationMessageReceivedHandler ApplicationMessageReceivedHandler { get; set; }

		public async Task<MqttClientConnectResult> ConnectAsync(IMqttClientOptions options, CancellationToken cancellationToken)
		{
			// Any options not built by MqttClientOptionsBuilder are refused here with an
			// ArgumentException.
			if (options is not Client.Options.MqttClientOptions built)
				throw new ArgumentException("Options must come from MqttClientOptionsBuilder.", nameof(options));
			this.options = options;
			await client.ConnectAsync(built.Options, cancellationToken).ConfigureAwait(false);
			// An empty result is returned, whereas MQTTnet 3.x fills it from the server's CONNACK.
			return new MqttClientConnectResult();
		}

		public Task DisconnectAsync(MqttClientDisconnectOptions options, CancellationToken cancellationToken)
		{
			// The given options are ignored, and a default MQTTnet 5 disconnect is sent instead.
			return client.DisconnectAsync(new V5.MqttClientDisconnectOptions(), cancellationToken);
		}

		public void Dispose()
		{
			client.Dispose();
		}

		public Task PingAsync(CancellationToken cancellationToken)
		{
			return client.PingAsync(cancellationToken);
		}

		public async Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken)
		{
			// Only the topic and payload are sent, so any QoS or retain flag set on the message is
			// ignored and the MQTTnet 5 defaults apply.
			var message = new V5.MqttApplicationMessageBuilder()
				.WithTopic(applicationMessage.Topic)
				.WithPayload(applicationMessage.Payload ?? Array.Empty<byte>())
				.Build();
			await client.PublishAsync(message, cancellationToken).ConfigureAwait(false);
			return new MqttClientPublishResult();
		}

		public Task SendExtendedAuthenticationExchangeDataAsync(MqttExtendedAuthenticationExchangeData data, CancellationToken cancellationToken)
		{
			// The exchange data passed in is ignored, and an empty MQTTnet 5 object is sent
			// instead.
			return client.SendEnhancedAuthenticationExchangeDataAsync(new V5.MqttEnhancedAuthenticationExchangeData(), cancellationToken);
		}

		public async Task<MqttClientSubscribeResult> SubscribeAsync(MqttClientSubscribeOptions options, CancellationToken cancellationToken)
		{
			var v5Options = new V5.MqttClientSubscribeOptions();
			foreach (var filter in options.TopicFilters)
			{
				v5Options.TopicFilters.Add(new V5.Packets.MqttTopicFilter
				{
					Topic = filter.Topic,
					QualityOfServiceLevel = (V5.Protocol.MqttQualityOfServiceLevel)(int)filter.QualityOfServiceLevel
				});
			}
			await client.SubscribeAsync(v5Options, cancellationToken).ConfigureAwait(false);
			// An empty result is returned, without the per-filter result codes that MQTTnet 3.x
			// reports.
			return new MqttClientSubscribeResult();
		}

		public async Task<MqttClientUnsubscribeResult> UnsubscribeAsync(MqttClientUnsubscribeOptions options, CancellationToken cancellationToken)
		{
			var v5Options = new V5.MqttClientUnsubscribeOptions();
			v5Options.TopicFilters.AddRange(options.TopicFilters);
			await client.UnsubscribeAsync(v5Options, cancellationToken).ConfigureAwait(false);
			return new MqttClientUnsubscribeResult();
		}
	}
}

namespace MQTTnet.Client
{
	/// <summary>
	/// The client as the code sees it; the code implements it too, so it holds only these members.
	/// </summary>
	public interface IMqttClient : IDisposable
	{
		bool IsConnected { get; }

		IMqttClientOptions Options { get; }

		IMqttClientConnectedHandler ConnectedHandler { get; set; }

		IMqttClientDisconnectedHandler DisconnectedHandler { get; set; }

		IMqttApplicationMessageReceivedHandler ApplicationMessageReceivedHandler { get; set; }

		Task<MqttClientConnectResult> ConnectAsync(IMqttClientOptions options, CancellationToken cancellationToken);

		Task DisconnectAsync(MqttClientDisconnectOptions options, CancellationToken cancellationToken);

		Task PingAsync(CancellationToken cancellationToken);

		Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken);

		Task SendExtendedAuthenticationExchangeDataAsync(MqttExtendedAuthenticationExchangeData data, CancellationToken cancellationToken);

		Task<MqttClientSubscribeResult> SubscribeAsync(MqttClientSubscribeOptions options, CancellationToken cancellationToken);

		Task<MqttClientUnsubscribeResult> UnsubscribeAsync(MqttClientUnsubscribeOptions options, CancellationToken cancellationToken);
	}

	public static class MqttClientExtensions
	{
		public static Task DisconnectAsync(this IMqttClient client)
		{
			if (client == null)
				throw new ArgumentNullException(nameof(client));
			return client.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None);
		}

		public static Task<MqttClientSubscribeResult> SubscribeAsync(this IMqttClient client, params MqttTopicFilter[] topicFilters)
		{
			if (client == null)
				throw new ArgumentNullException(nameof(client));
			var options = new MqttClientSubscribeOptions();
			options.TopicFilters.AddRange(topicFilters);
			return client.SubscribeAsync(options, CancellationToken.None);
		}
	}
}
