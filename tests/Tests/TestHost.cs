/*
 * Shared test helpers. FreePort finds a free loopback port, Becomes polls a condition, and Broker
 * starts a loopback MQTT server. Container builds the DI container, and Set writes a settings
 * object to a temp JSON file and registers it. Cloud is a minimal HTTP server on loopback that
 * queues every request and replies with the status and body a path function gives.
 */
extern alias MQTTnet5;
using Common.Configurations;
using Common.DependencyInjection;
using Common.DevicesIO.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    static class TestHost
    {
        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick a port. It is released again before returning, so
            // the port is free but not reserved.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Whether condition holds within 10 s.</summary>
        public static async Task<bool> Becomes(Func<bool> condition)
        {
            // At most 100 checks 100 ms apart, roughly 10 s. The final check after the loop
            // decides the result.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            return condition();
        }

        /// <summary>An MQTT broker on 127.0.0.1 only.</summary>
        public static async Task<MQTTnet5::MQTTnet.Server.MqttServer> Broker(int port)
        {
            // IPv4 is bound to loopback and IPv6 to IPAddress.None, so the broker does not listen
            // beyond this machine.
            var options = new MQTTnet5::MQTTnet.Server.MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(port)
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointBoundIPV6Address(IPAddress.None).Build();
            var server = new MQTTnet5::MQTTnet.Server.MqttServerFactory().CreateMqttServer(options);
            await server.StartAsync();
            return server;
        }

        /// <summary>The container as the programs build it: RegisterDefault, then CloudAPI's registration.</summary>
        public static AutofacContainerHost Container()
        {
            // Build is called here, so callers can resolve at once and only add settings through
            // Set.
            var host = new AutofacContainerHost().RegisterDefault().RegisterDeviceManagement();
            host.Build();
            return host;
        }

        /// <summary>Writes value to a temp JSON file and registers it under key by its absolute path.</summary>
        public static ConfigHelper Set<T>(this ConfigHelper config, string key, T value)
        {
            // A new GUID per call gives each Set its own file, even when the same key is set
            // twice.
            var path = Path.Combine(Path.GetTempPath(), $"lanrabex-{Guid.NewGuid():N}-{key}.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(value));
            // Returns the helper, so Set calls can be chained.
            return config.AddJsonFileConfig<T>(key, path);
        }
    }

    /// <summary>A cloud server on 127.0.0.1 that records each request and answers by path.</summary>
    sealed class Cloud : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly ConcurrentQueue<(string Path, WebHeaderCollection Headers, string Body)> Requests = new();

        public Cloud(Func<string, (int Status, string Body)> reply, string url = null)
        {
            // A caller-given URL lets a test pick the address before the server exists, as in the
            // retry test.
            Url = url ?? $"http://127.0.0.1:{TestHost.FreePort()}";
            // HttpListener prefixes must end with a slash.
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var c = await listener.GetContextAsync();
                    var body = await new StreamReader(c.Request.InputStream).ReadToEndAsync();
                    // The full path and query is recorded for the asserts. The reply is chosen by
                    // the path alone, without the query.
                    Requests.Enqueue((c.Request.Url.PathAndQuery, (WebHeaderCollection)c.Request.Headers, body));
                    var (status, text) = reply(c.Request.Url.AbsolutePath);
                    var bytes = Encoding.UTF8.GetBytes(text);
                    c.Response.StatusCode = status;
                    c.Response.ContentType = "application/json";
                    // The body length is set before writing, and Close ends each response.
                    c.Response.ContentLength64 = bytes.Length;
                    await c.Response.OutputStream.WriteAsync(bytes);
                    c.Response.Close();
                }
            });
        }

        /// <summary>
        /// Closing the listener ends the server, and later requests to the URL get no answer.
        /// </summary>
        public void Dispose() => listener.Close();
    }
}
