/*
 * Exercises the client-side login classes over a real gRPC connection to the in-process service,
 * with CloudEnv as the cloud. The client gets its own ConfigHelper, which holds only the service's
 * RPC port. Cloud addresses and the proxy are set in the service's shared ConfigHelper, which
 * DisposeAsync partly resets.
 */
using Common.Authorization;
using Common.Configurations;
using Common.Exceptions;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UICore.Authorization;
using UICore.CloudAPIs;
using UICore.Rpc;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The client's login classes against the service on 127.0.0.1, with the test's cloud.
    /// </summary>
    public class LoginClientTests : IAsyncLifetime
    {
        private readonly ServiceTestKit kit = new ServiceTestKit();
        private readonly CloudEnv env = new CloudEnv();
        private readonly RpcClientManager client;
        private readonly RpcLoginHelper login;

        public LoginClientTests()
        {
            var config = new ConfigHelper().Set("rpcport", new RpcPortConfig { Port = int.Parse(Service.Channel.ResolvedTarget.Split(':').Last()) });
            client = new RpcClientManager(kit.Logger, kit.EventAggregator, config);
            login = new RpcLoginHelper(new RpcCertAPI(client), new RpcCCLoginAPI(client), kit.Logger);
        }

        public Task InitializeAsync() => env.Start();

        public async Task DisposeAsync()
        {
            // The proxy test leaves a proxy that no longer listens in the service's configuration.
            // Clearing it keeps later cloud calls direct.
            Service.Host.Resolve<ConfigHelper>().Set("proxy", new ProxyConfig());
            await client.GetUserCommandClient().LogoutAsync();
            client.Dispose();
            await env.DisposeAsync();
        }

        [Fact]
        public async Task WrongPasswordComesAsTheErrorTheClientLocalizes()
        {
            using var refusing = new Cloud(path => (200, """{"status":1,"info":"Password is error"}"""));
            Service.Host.Resolve<ConfigHelper>().Set("urls", new UrlsConfig { CertAPI = refusing.Url, CloudAPI = refusing.Url });
            // The cloud's info text reaches the client as ErrorMessage, unchanged.
            var ex = await Assert.ThrowsAsync<RpcInvokeExtensionException>(() => login.LoginAsync(LoginType.EmailOrPhone, "ann@x.org", "bad"));
            Assert.Equal("Password is error", ex.ErrorMessage);
        }

        [Fact]
        public async Task ALoginLetsTheNextLogoutRun()
        {
            var users = new RpcUserManager(kit.Logger, client, kit.EventAggregator);
            // CloudMainWindow's logout holds the switch; the window then closes.
            Assert.True(UICore.GlobalHelper.Default.SetSwitch("Logout_Flag"));
            // The second SetSwitch succeeds only if the switch taken above was released by the
            // time Logout and the login have run.
            users.Logout();
            users.AddLoggedUser(await login.LoginAsync(LoginType.EmailOrPhone, "ann@x.org", "pw"));
            Assert.True(UICore.GlobalHelper.Default.SetSwitch("Logout_Flag"));
        }

        [Fact]
        public async Task CloudCallsGoThroughTheProxySetting()
        {
            // Port 0 lets the system choose a free port, which LocalEndpoint then reports.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // Nothing listens at this address, so only the proxy can see a request meant for it.
            var cloud = $"127.0.0.1:{TestHost.FreePort()}";
            var config = Service.Host.Resolve<ConfigHelper>();
            config.Set("urls", new UrlsConfig { CertAPI = "http://" + cloud });
            config.Set("proxy", new ProxyConfig { ProxyEnable = true, Http = $"http://{proxy.LocalEndpoint}" });
            var call = login.LoginAsync(LoginType.EmailOrPhone, "ann@x.org", "pw");
            using (var asked = await proxy.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10)))
            {
                // The first line of an HTTP request sent through a proxy names the target host and
                // port, so it must contain the cloud address.
                Assert.Contains(cloud, await new StreamReader(asked.GetStream()).ReadLineAsync());
            }
            proxy.Stop();
            // With the proxy stopped and no real cloud, the login has to fail; any exception type
            // is accepted.
            await Assert.ThrowsAnyAsync<Exception>(() => call);
        }
    }
}
