/*
 * Runs a fake cloud HTTP API and a loopback MQTT broker for one test class, and points the
 * service's shared configuration at both. Start has to run before DisposeAsync, which stops the
 * broker and then the cloud. BrokerLogins records the user name of each client that connects.
 */
extern alias MQTTnet5;
using Common.Configurations;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using V5 = MQTTnet5::MQTTnet;

namespace Tests
{
    /// <summary>
    /// A cloud API and an MQTT broker on 127.0.0.1 that the service's settings point at: the
    /// cloud knows one certificate user (ann, 77), one cloud-configuration user (bob, 78) and
    /// device D7.
    /// </summary>
    internal class CloudEnv : IAsyncDisposable
    {
        public readonly int BrokerPort = TestHost.FreePort();
        /// <summary>
        /// Filled by the broker's connect event, one entry per connection, in the order the
        /// connections arrive.
        /// </summary>
        public readonly BlockingCollection<string> BrokerLogins = new BlockingCollection<string>();
        /// <summary>
        /// Answers by request path. Any path not listed gets status 0 with an empty data array, so
        /// calls the tests don't check still succeed.
        /// </summary>
        public readonly Cloud Cloud = new Cloud(path => path switch
        {
            "/api/Login/loginByPasswordToMp" => (200, """{"status":0,"info":"ok","data":{"uid":77,"account":"ann","utoken":"tok7"}}"""),
            "/fenrinixCloud/user/login" => (200, """{"status":0,"data":{"uid":78,"account":"bob","token":"cc1"}}"""),
            "/fenrinixCloud/user/refreshToken" => (200, """{"status":0,"data":"cc2"}"""),
            "/fenrinixCloud/V6/device/getDeviceSnList" => (200, """{"status":0,"data":["D7"]}"""),
            "/fenrinixCloud/vn/transGroup/getTransGroupList" => (200, """{"status":0,"data":{"total":0,"list":[]}}"""),
            "/fenrinixCloud/dev/getAllDeviceList" => (200, """{"status":0,"data":{"total":1,"list":[{"devid":"D7","name":"pump","groupId":7,"groupName":"plant","mac":"AA:BB","onlineStatus":1}]}}"""),
            _ => (200, """{"status":0,"data":[]}""")
        });
        private V5.Server.MqttServer broker;

        public async Task Start()
        {
            broker = await TestHost.Broker(BrokerPort);
            broker.ClientConnectedAsync += e => { BrokerLogins.Add(e.UserName); return Task.CompletedTask; };
            // The service's ConfigHelper is shared by the whole process, so each Start overwrites
            // any urls a previous test left, including a refusing cloud.
            Service.Host.Resolve<ConfigHelper>()
                .Set("urls", new UrlsConfig { CertAPI = Cloud.Url, CloudAPI = Cloud.Url })
                .Set("mqtt", new MqttConfig { Url = $"mqtt://127.0.0.1:{BrokerPort}" });
        }

        public async ValueTask DisposeAsync()
        {
            await broker.StopAsync(new V5.Server.MqttServerStopOptions());
            broker.Dispose();
            Cloud.Dispose();
        }
    }
}
