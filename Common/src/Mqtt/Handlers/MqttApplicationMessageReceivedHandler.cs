/*
 * Turns MQTTnet's message-received handler interface into a plain delegate field. Each message is
 * passed on synchronously, and a finished task is returned.
 */
using MQTTnet;
using MQTTnet.Client.Receiving;
using System;
using System.Threading.Tasks;

namespace Common.Mqtt.Handlers
{
	public class MqttApplicationMessageReceivedHandler : IMqttApplicationMessageReceivedHandler
	{
		/// <summary>
		/// Subscribers are called in the order they were added; with none, messages are dropped.
		/// </summary>
		public EventHandler<MqttApplicationMessageReceivedEventArgs> @event;

		public Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
		{
			@event?.Invoke(this, e);
			return Task.CompletedTask;
		}
	}
}
