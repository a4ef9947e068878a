/*
 * Checks that MqttClientWrapper receives messages on its subscription and gets them again after
 * the broker is replaced on the same port. A separate version-5 client publishes repeatedly until
 * the wrapper's handler delivers the expected text.
 */
extern alias MQTTnet5;
using Common;
using Common.Abstractions;
using Common.Configurations;
using Common.Mqtt;
using MQTTnet;
using MQTTnet.Client;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using V5 = MQTTnet5::MQTTnet;

namespace Tests
{
    public class MqttClientWrapperTests
    {
        /// <summary>Publishes text from a v5 client until the wrapper hands it over (up to 20 s).</summary>
        private static async Task PublishUntilReceived(int port, string topic, BlockingCollection<byte[]> got, string text)
        {
            using var pub = new V5.MqttClientFactory().CreateMqttClient();
            await pub.ConnectAsync(new V5.MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build());
            var message = new V5.MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(Encoding.UTF8.GetBytes(text)).Build();
            // Publishing repeats because a message sent before the subscription is in place is
            // lost. Each round waits at least 250 ms, so 80 rounds allow about 20 s.
            for (var i = 0; i < 80; i++)
            {
                await pub.PublishAsync(message);
                // Drains every queued payload and ignores earlier texts, such as repeats of
                // "before restart", until the one it is waiting for appears.
                while (got.TryTake(out var bytes, 250))
                {
                    if (Encoding.UTF8.GetString(bytes) == text)
                        return;
                }
            }
            Assert.Fail($"'{text}' not received on {topic}");
        }

        [Fact]
        public async Task ReceivesOnItsSubscriptionAndResubscribesAfterBrokerRestart()
        {
            var port = TestHost.FreePort();
            var broker = await TestHost.Broker(port);
            var host = TestHost.Container();
            var wrapper = new MqttClientWrapper("mqtt", new Uri($"mqtt://127.0.0.1:{port}"), "ann", "p:pw", "lanrabex-test",
                host.Resolve<ISimpleLogger>(), CancellationToken.None, host.Resolve<ConfigHelper>(), null);
            var topic = MqttUtil.CreateTopic("D0001", MqttFunc.Transmission, MqttDirection.Up, "app1");
            var got = new BlockingCollection<byte[]>();
            wrapper.OnReceived += MqttUtil.CreateMqttOnRecvHandler(got.Add, topic);
            try
            {
                await wrapper.Start();
                Assert.True(wrapper.IsAvailable);
                await wrapper.Client.SubscribeAsync(new MqttTopicFilter { Topic = topic });
                await PublishUntilReceived(port, topic, got, "before restart");

                // The new broker on the same port starts without subscriptions, so "after restart"
                // can only arrive if the wrapper reconnected and subscribed again.
                await broker.StopAsync(new V5.Server.MqttServerStopOptions());
                broker.Dispose();
                broker = await TestHost.Broker(port);
                await PublishUntilReceived(port, topic, got, "after restart");
                // The resubscribe runs inside the connect; the wrapper marks itself available after it.
                Assert.True(await TestHost.Becomes(() => wrapper.IsAvailable));
            }
            finally
            {
                // broker was reassigned after the restart, so this stops whichever broker is
                // current.
                wrapper.Stop();
                await broker.StopAsync(new V5.Server.MqttServerStopOptions());
                broker.Dispose();
            }
        }
    }
}
