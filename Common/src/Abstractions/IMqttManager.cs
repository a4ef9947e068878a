/*
 * Declares the cloud MQTT operations: registering devices, raw publishes, request-and-reply
 * exchanges that wait for an answer, and keyed topic subscriptions whose callbacks get each
 * received payload.
 */
using Common.Models.APIResult;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Common.Abstractions
{
    /// <summary>
    /// The cloud MQTT connection of the current user: device topics, AT commands and routing of
    /// received payloads to their subscribers.
    /// </summary>
    public interface IMqttManager
    {
        string AppTag { get; }
        event EventHandler<EventArgs> OnConnected;
        void Clear();
        Task RegisterDevices(string[] deviceIds);
        Task<bool> IsDeviceRegistered(string deviceId);
        Task<MqttA_ATResult[]> PublishA_ATCommand(string devId, TimeSpan timeout, Encoding encoding, params string[] cmds);
        Task<int> Publish(byte[] message, string devId, int devIdIndex, MqttFunc mqttFunc, MqttDirection mqttDirection, string appTag = null);
        Task<bool> PublishWaitStatus(byte[] message, string devId, MqttFunc mqttFunc, MqttDirection mqttDirection, TimeSpan timeout, bool checkStatus, int expectedStatus);
        /// <summary>
        /// A subscription is identified by subscriberKey together with the topic built from the
        /// other arguments, so UnSubscribeTopic must be given the same arguments to remove it.
        /// </summary>
        Task SubscribeTopic(string subscriberKey, string devId, int serialPort, MqttFunc mqttFunc, MqttDirection mqttDirection, string command, Action<byte[]> onReceived = null);
        Task UnSubscribeTopic(string subscriberKey, string devId, int serialPort, MqttFunc mqttFunc, MqttDirection mqttDirection, string command);
    }
}
