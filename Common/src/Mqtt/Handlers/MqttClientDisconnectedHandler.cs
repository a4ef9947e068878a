/*
 * Turns MQTTnet's disconnected-handler interface into a delegate field that is called
 * synchronously each time the connection drops.
 */
using MQTTnet.Client.Disconnecting;
using System;
using System.Threading.Tasks;

namespace Common.Mqtt.Handlers
{
	public class MqttClientDisconnectedHandler : IMqttClientDisconnectedHandler
	{
		public EventHandler<MqttClientDisconnectedEventArgs> @event;

		public Task HandleDisconnectedAsync(MqttClientDisconnectedEventArgs e)
		{
			@event?.Invoke(this, e);
			return Task.CompletedTask;
		}
	}
}
