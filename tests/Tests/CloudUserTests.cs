/*
 * Drives the running service over gRPC and MQTT against the cloud and broker that CloudEnv
 * provides. Each test gets a fresh CloudEnv started in InitializeAsync. DisposeAsync logs the user
 * out before tearing the environment down, so the next test starts with no current user. The tests
 * cover password login, token refresh events, saved logins, device heartbeats turning into
 * DeviceChanged events, and a channel that bridges serial bytes over MQTT topics.
 */
extern alias MQTTnet5;
using Common;
using Common.Abstractions;
using Common.Authorization;
using Common.Configurations;
using Common.Events;
using Common.Models;
using Common.Mqtt;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Common.Rpc.Grpc.User;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Prism.Events;
using ServiceCore.DataStoreage;
using ServiceCore.VsPortIO;
using ServiceCore.VsPortIO.Handlers;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using V5 = MQTTnet5::MQTTnet;

namespace Tests
{
    /// <summary>
    /// Cloud login, the remembered login and a cloud channel, through the service with a cloud
    /// API and an MQTT broker of the test's on 127.0.0.1.
    /// </summary>
    public class CloudUserTests : IAsyncLifetime
    {
        private readonly UserCommand.UserCommandClient user = new UserCommand.UserCommandClient(Service.Channel);
        private readonly CloudEnv env = new CloudEnv();

        public Task InitializeAsync() => env.Start();

        /// <summary>
        /// Logging out first leaves the service without a user even when a test failed partway
        /// through.
        /// </summary>
        public async Task DisposeAsync()
        {
            await user.LogoutAsync(new Empty());
            await env.DisposeAsync();
        }

        /// <summary>
        /// Against the default CloudEnv this logs in as uid 77, account "ann", token "tok7".
        /// </summary>
        private Task<LoginByPasswordToMpResult> Login() => user.LoginByPasswordToMpAsync(new LoginByPasswordToMpRequest { Username = "ann@x.org", Password = "pw" }).ResponseAsync;

        [Fact]
        public async Task TheFirstMqttConnectReachesTheStatusLoadAttachedAfterIt()
        {
            await Login();
            // LoginHelper attaches its device status load once the login has connected MQTT.
            var heard = false;
            EventHandler<EventArgs> onConnected = (s, e) => heard = true;
            Service.Host.Resolve<IMqttManager>().OnConnected += onConnected;
            Service.Host.Resolve<IMqttManager>().OnConnected -= onConnected;
            Assert.True(heard);
            // Polls at most 60 times with 100 ms between checks, so the status load has about 6 s
            // to reach the cloud.
            for (var i = 0; i < 60 && !env.Cloud.Requests.Any(r => r.Path == "/fenrinixCloud/V6/device/getDeviceNosForOnline"); i++)
            {
                await Task.Delay(100);
            }
            Assert.Contains(env.Cloud.Requests, r => r.Path == "/fenrinixCloud/V6/device/getDeviceNosForOnline");
        }

        [Fact]
        public async Task ADevicesHeartbeatIsSentToTheClientsAsDeviceChanged()
        {
            var events = new BlockingCollection<ServiceEventArgs>();
            // PublisherThread makes the event land in the collection during the publish, and the
            // filter keeps only DeviceChanged events.
            Service.Host.Resolve<IEventAggregator>().GetEvent<ServiceEvent>().Subscribe(events.Add, ThreadOption.PublisherThread, true, e => e.EventType == ServiceEventType.DeviceChanged);
            await Login();
            using var device = new V5.MqttClientFactory().CreateMqttClient();
            await device.ConnectAsync(new V5.MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", env.BrokerPort).Build());
            // The topic is built with the service's own AppTag so it matches what the service
            // subscribed to for device D7.
            var heart = MqttUtil.CreateTopic("D7", MqttFunc.Heart, MqttDirection.Up, Service.Host.Resolve<IMqttManager>().AppTag);
            await device.PublishAsync(new V5.MqttApplicationMessageBuilder().WithTopic(heart).WithPayload("{}").Build());

            Assert.True(events.TryTake(out var e, 10000));
            var data = e.OriginalData.Unpack<IoChannelChangedOriginalData>();
            // The event must name D7 as its only port, be of type DeviceStatus and report the
            // device Online.
            Assert.Equal(("D7", (int)IoChannelChangedOriginalDataType.DeviceStatus, (int)DeviceStatus.Online), (data.PortNames.List.Single(), data.Type, data.NewData.DeviceStatus));
        }

        [Fact]
        public async Task WrongPasswordComesBackAsTheCloudsText()
        {
            // Every path answers status 1, so the login fails at its first cloud call whatever
            // that path is.
            using var refusing = new Cloud(path => (200, """{"status":1,"info":"Password is error"}"""));
            Service.Host.Resolve<ConfigHelper>().Set("urls", new UrlsConfig { CertAPI = refusing.Url, CloudAPI = refusing.Url });
            var ex = await Assert.ThrowsAsync<RpcException>(Login);
            Assert.Equal("Password is error", ex.Status.Detail);
            // A failed login must not leave a remembered or current user behind.
            Assert.False((await user.AutoLoginGetCurrentUserAsync(new Empty())).HasUser);
        }

        [Fact]
        public async Task TokenRefreshSendsTheNewTokenOrTheErrorText()
        {
            // LoginByPassword uses the cloud-configuration login, which the default cloud answers
            // with uid 78 and token "cc1".
            var reply = await user.LoginByPasswordAsync(new LoginByPasswordRequest { PhoneNum = "555", Pwd = "pw" });
            Assert.Equal((78L, "cc1"), (reply.Uid, reply.Token));
            var events = new BlockingCollection<Common.Events.ServiceEventArgs>();
            // Keeps only the two event types this test asserts on: 0xC, whose data unpacks as
            // UpdateTokenData, and 6, whose data unpacks as ErrorInfoData.
            Service.Host.Resolve<Prism.Events.IEventAggregator>().GetEvent<Common.Events.ServiceEvent>().Subscribe(events.Add, Prism.Events.ThreadOption.PublisherThread, true, e => e.EventType == 0xC || e.EventType == 6);
            // The cast gives access to RefreshToken and CurrentUser on the concrete type.
            var userManager = (ServiceCore.Authorization.UserManager)Service.Host.Resolve<IUserManager>();

            await userManager.RefreshToken();
            Assert.True(events.TryTake(out var updated, 5000));
            Assert.Equal((0xC, "cc2"), (updated.EventType, updated.OriginalData.Unpack<UpdateTokenData>().Token));
            // Besides the event, the stored user's token is replaced, so later calls use "cc2".
            Assert.Equal("cc2", userManager.CurrentUser.UToken);

            using var refusing = new Cloud(path => (200, """{"status":1,"info":"token expired"}"""));
            // With the refusing cloud, the same refresh has to raise event 6 carrying the cloud's
            // info text instead of a new token.
            Service.Host.Resolve<ConfigHelper>().Set("urls", new UrlsConfig { CertAPI = refusing.Url, CloudAPI = refusing.Url });
            await userManager.RefreshToken();
            Assert.True(events.TryTake(out var failed, 5000));
            Assert.Equal((6, "token expired"), (failed.EventType, failed.OriginalData.Unpack<ErrorInfoData>().ErrorInfo));
        }

        [Fact]
        public async Task RememberedLoginIsSavedLoadedAndRemoved()
        {
            await user.AutoLoginSaveUserAsync(new AutoLoginSaveUserRequest { User = new AutoLoginLoadUser { Auto = true, Remember = true, LoginType = LoginType.UserName, Account = "ann", Pwd = "pw" } });
            // Users is keyed by account, so the saved entry comes back under "ann" with its flags
            // and password.
            var saved = (await user.AutoLoginLoadUsersAsync(new Empty())).Users.Single();
            Assert.Equal(("ann", true, LoginType.UserName, "pw"), (saved.Key, saved.Value.Auto, saved.Value.LoginType, saved.Value.Pwd));
            // An empty request is enough here: after it the list must be empty.
            await user.AutoLoginRemoveUserAsync(new AutoLoginRemoveUserRequest());
            Assert.Empty((await user.AutoLoginLoadUsersAsync(new Empty())).Users);
        }

        [Fact]
        public async Task CloudChannelPublishesSerialBytesAndWritesTheDevicesReplyBack()
        {
            await Login();
            var kit = new ServiceTestKit();
            var param = new ChannelParamsModel { DeviceId = "D7", RemoteType = RemoteType.UnSerialDevice };
            var counter = new BytesCounterHandler(kit.Logger, kit.HcPool, kit.Counters, kit.EventAggregator);
            // The chain is counter first, then the MQTT handler. Bytes pass through the counter
            // before they are published for device D7.
            counter.AddNext(new MqttClientHandler(param, kit.Logger, kit.HcPool, kit.IoStatus, Service.Host.Resolve<IDeviceManager>(), Service.Host.Resolve<IMqttManager>(), kit.EventAggregator, 1));
            var context = new StartContext(new StartParams("COM60"));
            await counter.Start(context);
            // Start reports failures through the context, not by throwing, so they have to be
            // surfaced here.
            context.ThrowIfError();

            // The test's device: watches everything and answers on the topic the channel listens to.
            using var device = new V5.MqttClientFactory().CreateMqttClient();
            var seen = new BlockingCollection<(string topic, string text)>();
            device.ApplicationMessageReceivedAsync += e => { seen.Add((e.ApplicationMessage.Topic, Encoding.ASCII.GetString(e.ApplicationMessage.Payload))); return Task.CompletedTask; };
            await device.ConnectAsync(new V5.MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", env.BrokerPort).Build());
            // The wildcard catches every topic under D7, so the assert below can check the exact
            // topic the channel publishes on.
            await device.SubscribeAsync(new V5.MqttClientSubscribeOptionsBuilder().WithTopicFilter("/at/D7/#").Build());

            var c = kit.HcPool.GetNextContext();
            c.VsPortData = Encoding.ASCII.GetBytes("serial");
            await counter.ExecNext(c);
            Assert.True(seen.TryTake(out var sent, 10000));
            // Serial bytes go out unchanged on the d2a topic.
            Assert.Equal(("/at/D7/0/1/d2a", "serial"), sent);

            await device.PublishAsync(new V5.MqttApplicationMessageBuilder().WithTopic("/at/D7/0/1/a2d").WithPayload(Encoding.ASCII.GetBytes("hdreply")).Build());
            // The device sends "hdreply" on a2d, and the monitoring event of type 3 with Direction
            // 1 must carry "reply", so the two leading bytes are gone before the data is written
            // back.
            Assert.Equal("reply", kit.Next<MonitoringOriginalData>(3, m => m.Direction == 1).Bytes.ToStringUtf8());
            await counter.Stop();
        }
    }
}
