/*
 * Wraps an MQTTnet client with credential building, a small lifecycle state machine and automatic
 * reconnection. The constructor installs handler objects whose delegate fields back the public
 * events. An inner decorator records each subscription so it can be replayed whenever the
 * connection comes up. Start connects once from the initial state, and a disconnect schedules
 * Reconnect after a one-second delay, which rebuilds the options with the current credentials.
 * Stop unhooks the wrapper's own handlers, disposes the client and moves to the stopped state,
 * after which connect attempts are refused. Subclasses hook in through ReconnectCore, StopCore and
 * ConnectedStateSetted.
 */
using System;
using System.Threading.Tasks;
using Common.Extensions;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using Common.Configurations;
using System.Collections.Concurrent;
using System.Threading;
using MQTTnet.Server;
using Common.Mqtt.Handlers;
using Common.Utils;
using Common.Models;
using Common.Exceptions;
using System.Linq;
using Common.Abstractions;

namespace Common.Mqtt
{
	public class MqttClientWrapper
	{
		private readonly string logGroup;
		private InternalMqttClient client;
		private readonly Uri mqttUrl;
		private readonly string userName;
		/// <summary>
		/// clientPassword;usertoken;usrpassword
		/// </summary>
		private string password;
		private readonly string clientId;
		private readonly ISimpleLogger logger;
		private readonly CancellationToken cancellationToken;
		private readonly ConfigHelper configHelper;
		private readonly IUserManager userManager;
		private IMqttClientOptions mqttOptions;

		/// <summary>
		/// 0:NoInit
		/// 1:Available
		/// 2:reconnecting
		/// 3:stop
		/// </summary>
		private byte state;
		/// <summary>
		/// Guards state changes so that SetStop cannot be overwritten by a connect or reconnect
		/// finishing at the same moment.
		/// </summary>
		private readonly object stateLocker = new object();
	 

		public MqttClientWrapper(string logGroup, Uri mqttUrl, string userName, string password, string clientId, ISimpleLogger logger, CancellationToken cancellationToken, ConfigHelper configHelper, IUserManager userManager)
		{
			this.logGroup = logGroup;
			this.mqttUrl = mqttUrl;
			this.userName = userName;
			this.password = password;
			this.clientId = clientId;
			this.logger = logger;
			this.cancellationToken = cancellationToken;
			this.configHelper = configHelper;
			this.userManager = userManager;

			// The handler objects must be assigned before the events below are subscribed, because
			// the event accessors cast these handlers. Setting ConnectedHandler also attaches
			// ReSubscribeAsync first, so resubscription runs before the wrapper's own connected
			// logging.
			var factory = new MqttFactory();
			client = new InternalMqttClient(factory.CreateMqttClient(), this);

			client.ApplicationMessageReceivedHandler = new MqttApplicationMessageReceivedHandler();
			client.ConnectedHandler = new MqttClientConnectedHandler();
			client.DisconnectedHandler = new MqttClientDisconnectedHandler();

			this.OnReceived += Mqtt_client_MqttMsgPublishReceived;
			this.OnConnected += Mqtt_client_MqttClientConnected;
			this.OnDisconnected += Mqtt_client_ConnectionClosed;
		}

		/// <summary>
		/// Event accessors write to the delegate fields of the installed handler objects. They work
		/// only while client is non-null, that is, before Stop.
		/// </summary>
		public event EventHandler<MqttApplicationMessageReceivedEventArgs> OnReceived
		{
			add => (client.ApplicationMessageReceivedHandler as MqttApplicationMessageReceivedHandler).@event += value;

			remove => (client.ApplicationMessageReceivedHandler as MqttApplicationMessageReceivedHandler).@event -= value;
		}

		public event EventHandler<MqttClientConnectedEventArgs> OnConnected
		{
			add => (client.ConnectedHandler as MqttClientConnectedHandler).@event += value;
			remove => (client.ConnectedHandler as MqttClientConnectedHandler).@event -= value;
		}

		public event EventHandler<MqttClientDisconnectedEventArgs> OnDisconnected
		{
			add => (client.DisconnectedHandler as MqttClientDisconnectedHandler).@event += value;
			remove => (client.DisconnectedHandler as MqttClientDisconnectedHandler).@event -= value;
		}

		/// <summary>
		/// Decorator that passes every call to the real client. It also keeps a map of subscribed
		/// topic filters, keyed by topic, so they can be resubscribed after each new connection.
		/// </summary>
		private class InternalMqttClient : IMqttClient
		{
			private IMqttClient mqttClient;
			private readonly MqttClientWrapper owner;
			/// <summary>
			/// A later subscription to the same topic replaces the stored filter, for example one
			/// with a new QoS.
			/// </summary>
			private ConcurrentDictionary<string, MqttTopicFilter> topics = new ConcurrentDictionary<string, MqttTopicFilter>();
			public InternalMqttClient(IMqttClient mqttClient, MqttClientWrapper owner)
			{
				this.mqttClient = mqttClient;
				this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
			}

			public bool IsConnected => this.mqttClient.IsConnected;

			public IMqttClientOptions Options => this.mqttClient.Options;

			/// <summary>
			/// The assigned value must be a MqttClientConnectedHandler, since the setter casts it
			/// to attach ReSubscribeAsync to its delegate.
			/// </summary>
			public IMqttClientConnectedHandler ConnectedHandler { get => this.mqttClient.ConnectedHandler;
				set
				{
					this.mqttClient.ConnectedHandler = value;
					(this.mqttClient.ConnectedHandler as MqttClientConnectedHandler).@event += ReSubscribeAsync;
				}
			}

			public IMqttClientDisconnectedHandler DisconnectedHandler { get => this.mqttClient.DisconnectedHandler; set => mqttClient.DisconnectedHandler = value; }

			public MQTTnet.Client.Receiving.IMqttApplicationMessageReceivedHandler ApplicationMessageReceivedHandler
			{
				get => this.mqttClient.ApplicationMessageReceivedHandler; set => this.mqttClient.ApplicationMessageReceivedHandler = value;
			}

			public Task<MqttClientConnectResult> ConnectAsync(IMqttClientOptions options, CancellationToken cancellationToken)
			{
				return this.mqttClient.ConnectAsync(options, cancellationToken);
			}

			public Task DisconnectAsync(MqttClientDisconnectOptions options, CancellationToken cancellationToken)
			{
				return this.mqttClient.DisconnectAsync(options, cancellationToken);
			}

			public void Dispose()
			{
				this.mqttClient.Dispose();
			}

			public Task PingAsync(CancellationToken cancellationToken)
			{
				return this.mqttClient.PingAsync(cancellationToken);
			}

			public Task<MQTTnet.Client.Publishing.MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken)
			{
				return this.mqttClient.PublishAsync(applicationMessage, cancellationToken);
			}

			public Task SendExtendedAuthenticationExchangeDataAsync(MQTTnet.Client.ExtendedAuthenticationExchange.MqttExtendedAuthenticationExchangeData data, CancellationToken cancellationToken)
			{
				return this.mqttClient.SendExtendedAuthenticationExchangeDataAsync(data, cancellationToken);
			}

			public Task<MQTTnet.Client.Subscribing.MqttClientSubscribeResult> SubscribeAsync(MQTTnet.Client.Subscribing.MqttClientSubscribeOptions options, CancellationToken cancellationToken)
			{
				// Topics are recorded before the broker call, so they stay listed for
				// resubscription even if this subscribe fails.
				foreach (var topicFilter in options.TopicFilters)
				{
					topics.AddOrUpdate(topicFilter.Topic, topicFilter, (k, v) => { return topicFilter; });
				}
				// A faulted or cancelled subscribe completes with a null result instead of passing
				// on the exception.
				return this.mqttClient.SubscribeAsync(options, cancellationToken).ContinueWith(t =>
				{
					if (t.Status == TaskStatus.RanToCompletion)
					{
						return t.Result;
					}
					else
					{
						return null;
					}
				});
			}

			public Task<MQTTnet.Client.Unsubscribing.MqttClientUnsubscribeResult> UnsubscribeAsync(MQTTnet.Client.Unsubscribing.MqttClientUnsubscribeOptions options, CancellationToken cancellationToken)
			{
				foreach (var topic in options.TopicFilters)
				{
					topics.TryRemove(topic, out MqttTopicFilter _);
				}
				return this.mqttClient.UnsubscribeAsync(options, cancellationToken);
			}

			/// <summary>
			/// Runs inside the connected event and blocks until the stored filters are subscribed
			/// again. This is needed because clean-session connections start with no subscriptions
			/// on the broker.
			/// </summary>
			internal void ReSubscribeAsync(object sender, MqttClientConnectedEventArgs args)
			{
				var topics = this.topics.Values.ToArray();
				if (topics.Length > 0)
				{
					this.mqttClient.SubscribeAsync(topics).GetAwaiter().GetResult();
				}
			}
		}

		public IMqttClient Client { get => client; }

		/// <summary>
		/// Connects only from state 0. A failure is logged, not rethrown, and leaves the state at
		/// 0, so Start can be called again. If Stop ran during the connect, SetConnected refuses
		/// and that is logged too.
		/// </summary>
		public async Task Start()
		{
			try
			{
				if (state == 0)
				{
					BuildMqttOption();
					await client.ConnectAsync(mqttOptions, CancellationToken.None);
					if (!SetConnected())
					{
						throw new InvalidOperationException("MqttClientWrapper has stopped.");
					}
				}
				else
				{
					logger.Debug($"mqtt alrerady connected {mqttUrl}.", logGroup);
				}
			}
			catch (Exception ex)
			{
				logger.Error($"connect {mqttUrl} failed!", ex, logGroup);
			}
		}

		/// <summary>
		/// The wrapper's own disconnect handler is removed before disconnecting, so this deliberate
		/// disconnect does not schedule a reconnect. The disconnect is not awaited before Dispose.
		/// The state becomes stopped even when the client was already gone.
		/// </summary>
		public void Stop()
		{
			if (client != null)
			{
				this.StopCore();
				this.OnReceived -= Mqtt_client_MqttMsgPublishReceived;
				this.OnConnected -= Mqtt_client_MqttClientConnected;
				this.OnDisconnected -= Mqtt_client_ConnectionClosed;
				this.client.DisconnectAsync();
				this.client.Dispose();
				this.client = null;
			}
			SetStop();
		}

		protected virtual Task ReconnectCore()
		{
			return Task.CompletedTask;
		}

		protected virtual void StopCore()
		{

		}

		protected virtual Task ConnectedStateSetted()
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// With a user manager, the password is rebuilt on every connect as "t:" plus the token for
		/// token logins, or "p:" plus the password otherwise. A URL with no port (Port -1) uses
		/// 1883.
		/// </summary>
		private void BuildMqttOption()
		{
			if (this.userManager != null)
			{
				var currentUser = userManager.CurrentUser;
				password = (int)currentUser.LoggedType == (int)LoggedType.Token ? "t:" + currentUser.UToken : "p:" + currentUser.Password;
				logger.Verbose("MqttClientWrapper use UserManager clientId", "DefaultVerbose");
			}
			else
				logger.Verbose("MqttClientWrapper use password arg", "DefaultVerbose");

			var builder = new MqttClientOptionsBuilder()
				  .WithClientId(clientId)
				  .WithCredentials(userName, password)
				  .WithTcpServer(mqttUrl.Host, mqttUrl.Port == -1 ? 1883 : mqttUrl.Port)
				  .WithCleanSession(true);
			mqttOptions = builder.Build();
		}

		/// <summary>
		/// The state is marked reconnecting first, so a stopped wrapper refuses to reconnect.
		/// Options are rebuilt to pick up the current user's credentials. Failures are only logged.
		/// </summary>
		private async Task Reconnect()
		{
		    try
			{
				if (!SetReConnected())
				{
					throw new InvalidOperationException("MqttClientWrapper has stopped.");
				}
				BuildMqttOption();
				await client.ConnectAsync(mqttOptions, CancellationToken.None);
                await ReconnectCore();
				if (!SetConnected())
				{
					throw new InvalidOperationException("MqttClientWrapper has stopped.");
				}
			}
			catch (Exception e)
			{
				logger.Error("First commected failed", e, logGroup);
			}
		}

		private void Mqtt_client_MqttClientConnected(object sender, MqttClientConnectedEventArgs e)
		{
			logger.Verbose(string.Format("Mqtt_client_MqttClientConnected"), logGroup);
		}

		private void Mqtt_client_ConnectionClosed(object sender, MqttClientDisconnectedEventArgs e)
		{
			logger.Verbose("Mqtt_client_ConnectionClosed", logGroup);
			// Waits one second on a continuation before reconnecting, so the disconnected event
			// returns at once. The resulting task is not observed.
			Task.Delay(1000).ContinueWith(async t =>
			{
				await Reconnect();
			});
		}

		private void Mqtt_client_MqttMsgPublishReceived(object sender, MqttApplicationMessageReceivedEventArgs e)
		{
			logger.Verbose($"Mqtt_client_MqttMsgPublishReceived {e.ApplicationMessage.Payload.Length}", logGroup);
		}

		public bool IsAvailable => state == 1;

		/// <summary>
		/// Fast paths read state without the lock. The lock is taken only for a real change, and
		/// state is checked again inside it, because Stop may set 3 in between. The hook's task is
		/// not awaited.
		/// </summary>
		private bool SetConnected()
		{
			if (state == 1)
			{
				ConnectedStateSetted();
				return true;
			}
			else if (state == 3)
			{
				return false;
			}
			else
			{
				lock (stateLocker)
				{
					if (state != 3)
					{
						state = 1;
						ConnectedStateSetted();
						return true;
					}
					else
					{
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Same locking pattern as SetConnected, moving to reconnecting unless stopped.
		/// </summary>
		private bool SetReConnected()
		{
			if (state == 2)
			{
				return true;
			}
			else if (state == 3)
			{
				return false;
			}
			else
			{
				lock (stateLocker)
				{
					if (state != 3)
					{
						state = 2;
						return true;
					}
					else
					{
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Stopped is final; no other setter leaves state 3.
		/// </summary>
		private void SetStop()
		{
			lock (stateLocker)
			{
				state = 3;
			}
		}
	}
}
