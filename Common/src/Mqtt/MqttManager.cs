/*
 * Keeps one MQTT client for the signed-in user and builds device topic names. Connect creates the
 * client lazily under a lock, from the current user and the broker URL, and every subscribe and
 * publish goes through it first. Each received message is matched by exact topic against the
 * subscribers map, which is keyed by subscriber key and topic, and every matching callback gets
 * the payload. Request pairs a temporary reply subscription with a publish and a timeout. Clear
 * stops the client and forgets devices and subscriptions, so the next call connects again.
 */
using Common.Abstractions;
using Common.Configurations;
using Common.DevicesIO.Configurations;
using Common.Events;
using Common.Models.APIResult;
using MQTTnet;
using MQTTnet.Client;
using Newtonsoft.Json.Linq;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Mqtt
{
    /// <summary>
    /// The signed-in user's connection to the cloud broker (mqtt.json, or LANRABEX_MQTT_URL):
    /// device topics, AT commands and their replies, and received payloads routed to the
    /// subscriber keys that asked for their topic.
    /// </summary>
    internal class MqttManager : IMqttManager
    {
        private const string LOG_GROUP = "MqttManager";

        private readonly ISimpleLogger logger;
        private readonly ConfigHelper configHelper;
        private readonly IUserManager userManager;
        private readonly MqttManagerOption option;
        private readonly MqttConnectStatusChangedEvent connectStatusChanged;
        private readonly DeviceStatusChangedEvent deviceStatusChanged;
        /// <summary>
        /// Only the keys matter here, the byte value is unused. TryAdd makes each id register once
        /// until Clear.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> devices = new ConcurrentDictionary<string, byte>();
        /// <summary>
        /// Holds one callback per (subscriber key, topic) pair. Several keys may share a topic, and
        /// each of them gets every payload on it.
        /// </summary>
        private readonly ConcurrentDictionary<(string key, string topic), Action<byte[]>> subscribers = new ConcurrentDictionary<(string, string), Action<byte[]>>();
        /// <summary>
        /// Serialises Connect, so that concurrent first calls create only one client.
        /// </summary>
        private readonly SemaphoreSlim connectLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Null until the first Connect finishes, and null again after Clear.
        /// </summary>
        private MqttClientWrapper wrapper;
        private EventHandler<EventArgs> onConnected;

        public MqttManager(ISimpleLogger logger, ConfigHelper configHelper, IUserManager userManager, MqttManagerOption option, IEventAggregator eventAggregator)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.option = option ?? throw new ArgumentNullException(nameof(option));
            this.connectStatusChanged = eventAggregator.GetEvent<MqttConnectStatusChangedEvent>();
            this.deviceStatusChanged = eventAggregator.GetEvent<DeviceStatusChangedEvent>();
        }

        public string AppTag => option.AppTag;

        /// <summary>
        /// A handler attached while connected hears that connection at once: RegisterDevices
        /// connects before its caller can attach one.
        /// </summary>
        public event EventHandler<EventArgs> OnConnected
        {
            add
            {
                onConnected += value;
                // With no wrapper yet, the new handler is not called now and waits for the next
                // connection.
                if (wrapper?.IsAvailable == true)
                {
                    value(this, EventArgs.Empty);
                }
            }
            remove => onConnected -= value;
        }

        public void Clear()
        {
            // Subscriptions are forgotten along with the client, so callers must subscribe again
            // after the next connection.
            wrapper?.Stop();
            wrapper = null;
            devices.Clear();
            subscribers.Clear();
        }

        /// <summary>
        /// Connects as the current user if not yet connected, and listens to each device's
        /// heartbeat, which reports it online.
        /// </summary>
        public async Task RegisterDevices(string[] deviceIds)
        {
            await Connect();
            foreach (var devId in deviceIds)
            {
                // TryAdd returns false for an id that is already present, so a repeated id, in
                // this array or a later call, is subscribed only once.
                if (devices.TryAdd(devId, 0))
                {
                    // Any payload on the device's Up heartbeat topic publishes an Online status;
                    // the payload itself is ignored.
                    await Subscribe($"{devId}_heart", MqttUtil.CreateTopic(devId, MqttFunc.Heart, MqttDirection.Up, AppTag),
                        _ => deviceStatusChanged.Publish(new DeviceStatusChangedEventArgs(devId, devId, DeviceMqttMessageStatus.Online)));
                }
            }
        }

        public Task<bool> IsDeviceRegistered(string deviceId) => Task.FromResult(devices.ContainsKey(deviceId));

        public async Task<int> Publish(byte[] message, string devId, int devIdIndex, MqttFunc mqttFunc, MqttDirection mqttDirection, string appTag = null)
        {
            await PublishTo(CreateTopic(devId, devIdIndex, mqttFunc, mqttDirection, appTag), message);
            // Returns the payload length once PublishAsync completes; a 12-byte message returns
            // 12.
            return message.Length;
        }

        /// <summary>
        /// Sends a request to the device and waits for its answer on the opposite direction;
        /// with checkStatus the answer's "s" must be expectedStatus.
        /// </summary>
        public async Task<bool> PublishWaitStatus(byte[] message, string devId, MqttFunc mqttFunc, MqttDirection mqttDirection, TimeSpan timeout, bool checkStatus, int expectedStatus)
        {
            var reply = await Request(message, devId, mqttFunc, mqttDirection, timeout);
            // A null reply means the request timed out, and gives false. With checkStatus and
            // expectedStatus 0, {"s":0} gives true, while {"s":1} or a reply without s gives
            // false. A reply that is not JSON throws.
            return reply != null && (!checkStatus || JObject.Parse(Encoding.UTF8.GetString(reply)).Value<int?>("s") == expectedStatus);
        }

        /// <summary>
        /// Sends the AT commands as {"at":[...]} and gives the device's {"at":[{"c","r"}]} answer.
        /// </summary>
        public async Task<MqttA_ATResult[]> PublishA_ATCommand(string devId, TimeSpan timeout, Encoding encoding, params string[] cmds)
        {
            var encode = encoding ?? Encoding.UTF8;
            // With no encoding, UTF-8 is used both for the commands and for the answer. A timeout
            // throws TimeoutException instead of returning null.
            var reply = await Request(encode.GetBytes(MqttUtil.CreateJsonATCmd(cmds)), devId, MqttFunc.AT, MqttDirection.Down, timeout)
                ?? throw new TimeoutException($"no AT answer from {devId}");
            // A reply without an "at" member throws here.
            return JObject.Parse(encode.GetString(reply))["at"].ToObject<MqttA_ATResult[]>();
        }

        public Task SubscribeTopic(string subscriberKey, string devId, int serialPort, MqttFunc mqttFunc, MqttDirection mqttDirection, string command, Action<byte[]> onReceived = null)
        {
            // With no callback, a no-op is stored. The topic is still subscribed, and its key
            // still counts in UnSubscribeTopic.
            return Subscribe(subscriberKey, CreateTopic(devId, serialPort, mqttFunc, mqttDirection, command), onReceived ?? (_ => { }));
        }

        public async Task UnSubscribeTopic(string subscriberKey, string devId, int serialPort, MqttFunc mqttFunc, MqttDirection mqttDirection, string command)
        {
            var topic = CreateTopic(devId, serialPort, mqttFunc, mqttDirection, command);
            // The broker unsubscribe is sent only when this key was subscribed and no other key
            // still uses the topic. With no client, only the map entry is removed.
            if (subscribers.TryRemove((subscriberKey, topic), out _) && !subscribers.Keys.Any(k => k.topic == topic) && wrapper != null)
            {
                await wrapper.Client.UnsubscribeAsync(new MQTTnet.Client.Unsubscribing.MqttClientUnsubscribeOptions { TopicFilters = { topic } }, CancellationToken.None);
            }
        }

        /// <summary>
        /// The device topics that MqttUtil.CreateTopic has no letter for: /at (transparent data)
        /// and /cm (work-mode switch), with the port and the way the data goes.
        /// </summary>
        internal string CreateTopic(string devId, int serialPort, MqttFunc mqttFunc, MqttDirection mqttDirection, string tag)
        {
            // A null tag means this program's AppTag. Functions other than A_T and change_mode
            // pass the tag on to MqttUtil.CreateTopic.
            tag ??= AppTag;
            if (mqttFunc != MqttFunc.A_T && mqttFunc != MqttFunc.change_mode)
            {
                return MqttUtil.CreateTopic(devId, mqttFunc, mqttDirection, tag);
            }
            var f = mqttFunc == MqttFunc.A_T ? "at" : "cm";
            var d = mqttDirection switch
            {
                MqttDirection.App2Device => "a2d",
                MqttDirection.Device2App => "d2a",
                MqttDirection.Up => "u",
                _ => "d"
            };
            // Example: A_T for device D1 with AppTag T on port 2, App2Device, gives
            // /at/D1/T/2/a2d. Any direction not named above, such as Down, gives d.
            return $"/{f}/{devId}/{tag}/{serialPort}/{d}";
        }

        private async Task<byte[]> Request(byte[] message, string devId, MqttFunc mqttFunc, MqttDirection mqttDirection, TimeSpan timeout)
        {
            // The reply travels the opposite way: a Down request waits on Up, and any other
            // direction waits on Down. Both topics use port 0 and AppTag.
            var replyDirection = mqttDirection == MqttDirection.Down ? MqttDirection.Up : MqttDirection.Down;
            var replyTopic = CreateTopic(devId, 0, mqttFunc, replyDirection, AppTag);
            // RunContinuationsAsynchronously keeps the awaiting code from running inside the
            // receive callback that sets the result.
            var reply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            var key = $"request_{Guid.NewGuid():N}";
            // Subscribing before publishing means a quick answer is not missed. TrySetResult keeps
            // only the first reply.
            await Subscribe(key, replyTopic, r => reply.TrySetResult(r));
            try
            {
                await PublishTo(CreateTopic(devId, 0, mqttFunc, mqttDirection, AppTag), message);
                // On timeout the delay wins and null is returned. Result does not block here,
                // because WhenAny showed the reply task had finished.
                return await Task.WhenAny(reply.Task, Task.Delay(timeout)) == reply.Task ? reply.Task.Result : null;
            }
            finally
            {
                // Runs even if publishing throws. AppTag is passed as the tag, so the rebuilt
                // topic equals replyTopic.
                await UnSubscribeTopic(key, devId, 0, mqttFunc, replyDirection, AppTag);
            }
        }

        private async Task Subscribe(string key, string topic, Action<byte[]> onReceived)
        {
            await Connect();
            // The callback is stored before SubscribeAsync, so a message that arrives early
            // already finds it. The same key and topic again replaces the callback.
            subscribers[(key, topic)] = onReceived;
            await wrapper.Client.SubscribeAsync(new MqttTopicFilter { Topic = topic, QualityOfServiceLevel = MqttUtil.DEFAULT_QOS });
        }

        private async Task PublishTo(string topic, byte[] payload)
        {
            await Connect();
            await wrapper.Client.PublishAsync(new MqttApplicationMessage { Topic = topic, Payload = payload }, CancellationToken.None);
        }

        private async Task Connect()
        {
            await connectLock.WaitAsync();
            try
            {
                if (wrapper != null)
                {
                    return;
                }
                // Throws when nobody is signed in; finally still releases the lock.
                var user = userManager.CurrentUser ?? throw new InvalidOperationException("No user is signed in.");
                // The environment value wins over mqtt.json when it is set. If neither gives a
                // URL, new Uri below throws.
                var url = GlobalConstant.ENV_LANRABEX_MQTT_URL ?? (await configHelper.GetJsonFileConfigAsync<MqttConfig>("mqtt"))?.Url;
                // The broker address is masked in every later log message.
                logger.AddSensitive(url);
                // A certificate login keeps no password: it signs in with its token.
                var cert = user.LoggedType == LoggedType.Cert;
                // Example for a certificate user with uid 42 and AppTag T: the strings passed are
                // the account, "t:" plus the token, and "T_42", with no user manager. Other users
                // pass null in place of the token string and pass the user manager.
                var w = new MqttClientWrapper(LOG_GROUP, new Uri(url), user.Account, cert ? "t:" + user.UToken : null, $"{AppTag}_{user.Uid}", logger, CancellationToken.None, configHelper, cert ? null : userManager);
                w.OnReceived += (s, e) =>
                {
                    // ToList copies the matches first, so callbacks that subscribe or unsubscribe
                    // do not change the sequence being walked. Matching is by exact topic, not by
                    // wildcard.
                    foreach (var subscriber in subscribers.Where(kv => kv.Key.topic == e.ApplicationMessage.Topic).ToList())
                    {
                        subscriber.Value(e.ApplicationMessage.Payload);
                    }
                };
                w.OnConnected += (s, e) =>
                {
                    connectStatusChanged.Publish(new MqttConnectStatusChangedEventArgs(MqttConnectedStatus.Connected));
                    // Runs after the Prism event, each time the wrapper reports a connection.
                    onConnected?.Invoke(this, EventArgs.Empty);
                };
                w.OnDisconnected += (s, e) => connectStatusChanged.Publish(new MqttConnectStatusChangedEventArgs(MqttConnectedStatus.Disconnected));
                await w.Start();
                // Assigned only after Start, so other code sees no wrapper until the client is
                // running. If Start throws, wrapper stays null and the next call tries again.
                wrapper = w;
            }
            finally
            {
                connectLock.Release();
            }
        }
    }
}
