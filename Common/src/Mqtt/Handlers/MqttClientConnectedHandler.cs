/*
 * Turns MQTTnet's connected-handler interface into a delegate field that is called synchronously
 * on each connection.
 */
using MQTTnet.Client.Connecting;
using System;
using System.Threading.Tasks;

namespace Common.Mqtt.Handlers
{
	public class MqttClientConnectedHandler : IMqttClientConnectedHandler
	{
		public EventHandler<MqttClientConnectedEventArgs> @event;

		public Task HandleConnectedAsync(MqttClientConnectedEventArgs e)
		{
			@event?.Invoke(this, e);
			return Task.CompletedTask;
		}
	}
}
