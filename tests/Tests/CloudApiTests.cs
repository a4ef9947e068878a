/*
 * Drives CertAPI, CloudAPI and CCLoginAPI against Cloud, a local HTTP listener that records each
 * request and answers by path. Apis points both URL settings at that listener. AssertSent then
 * checks the oldest recorded request's path, JSON body and headers. The tests cover a login
 * followed by a device query, error replies turning into exceptions, and a token refresh that
 * retries until the server appears.
 */
using Common.Abstractions;
using Common.CloudAPIs;
using Common.Configurations;
using Common.Exceptions;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class CloudApiTests
    {
        private static (CertAPI, CloudAPI) Apis(Cloud cloud)
        {
            // The CertAPI is built by hand from the container's logger and config, while CloudAPI
            // comes from the container.
            var host = TestHost.Container();
            var config = host.Resolve<ConfigHelper>()
                .Set("config", new InternalConfig { Lang = "en" })
                .Set("urls", new UrlsConfig { CertAPI = cloud.Url, CloudAPI = cloud.Url });
            return (new CertAPI(host.Resolve<ISimpleLogger>(), config), host.Resolve<CloudAPI>());
        }

        private static void AssertSent(Cloud cloud, string path, string json, string token = null)
        {
            // TryDequeue takes the oldest request, so calls must be checked in the order they were
            // made.
            Assert.True(cloud.Requests.TryDequeue(out var r));
            Assert.Equal(path, r.Path);
            // DeepEquals compares the parsed JSON, so key order and spacing do not matter. The raw
            // body serves as the failure message.
            Assert.True(JToken.DeepEquals(JObject.Parse(json), JObject.Parse(r.Body)), r.Body);
            Assert.Equal("in-lanrabex", r.Headers["u-source"]);
            Assert.StartsWith("application/json", r.Headers["Content-Type"]);
            // With the default null, this asserts that no token header was sent at all.
            Assert.Equal(token, r.Headers["token"]);
        }

        [Fact]
        public async Task LoginThenDeviceListGoToTheUrlsServer()
        {
            using var cloud = new Cloud(path => path == "/api/Login/loginByPasswordToMp"
                ? (200, """{"status":0,"info":"ok","data":{"uid":42,"account":"ann","utoken":"tok1"}}""")
                : (200, """{"status":0,"data":{"dev":[{"devid":"D0001-U1","name":"pump","onlineStatus":1}],"total":1}}"""));
            var (cert, cloudApi) = Apis(cloud);

            var user = await cert.LoginByPasswordToMpAsync("ann@x.org", "pw");
            Assert.Equal((42L, "ann", "tok1"), (user.Uid, user.Account, user.UTtoken));
            // The password goes out as lowercase hex MD5 of its UTF-8 bytes, not as plain text.
            var md5 = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes("pw")));
            AssertSent(cloud, "/api/Login/loginByPasswordToMp",
                $$"""{"lang":0,"username":"ann@x.org","password":"{{md5}}","platformId":"YOUR_PLATFORM_ID"}""");

            var devs = await cloudApi.GetDevsAsync(user.Uid, user.UTtoken, 20, 10, "pu");
            var dev = devs.AllDevs.Single();
            // The asserts show DisplayName is USB1 while the reply's name field is pump.
            Assert.Equal(("D0001-U1", "USB1", 1L), (dev.Devid, dev.DisplayName, dev.OnlineStatus));
            AssertSent(cloud, "/fenrinixCloud/dev/getDevs",
                """{"seek":"pu","token":"tok1","qrCode":1,"desireRate":1,"page":{"from":20,"size":10}}""", "tok1");
        }

        [Fact]
        public async Task ServerErrorAndRefusalReachTheCallerWithTheirText()
        {
            using var cloud = new Cloud(path => path == "/fenrinixCloud/dev/getDevs"
                ? (500, "未定义数组索引: platformId")
                : (200, """{"status":1,"info":"Wrong password"}"""));
            var (cert, cloudApi) = Apis(cloud);

            // A 500 with a non-JSON body raises FenrinixApiServerException. It keeps the raw body
            // in Content, and its Message starts with the status code.
            var server = await Assert.ThrowsAsync<FenrinixApiServerException>(() => cloudApi.GetDevsAsync(42, "tok1", 0, 10));
            Assert.Equal("未定义数组索引: platformId", server.Content);
            Assert.StartsWith("[500]", server.Message);

            // A 200 reply with a non-zero status raises FenrinixApiException, and the info text
            // becomes its message.
            var refused = await Assert.ThrowsAsync<FenrinixApiException>(() => cert.LoginByPasswordToMpAsync("ann", "bad"));
            Assert.Equal("Wrong password", refused.Message);
        }

        [Fact]
        public async Task ATokenRefreshIsTriedAgainWhenTheServerIsNotYetUp()
        {
            // A free port with nothing listening on it yet, so the first refresh attempt is
            // refused.
            var url = $"http://127.0.0.1:{TestHost.FreePort()}";
            var host = TestHost.Container();
            var config = host.Resolve<ConfigHelper>().Set("urls", new UrlsConfig { CloudAPI = url });
            // The task is started without being awaited, so its retries run during the delay
            // below.
            var refresh = new CCLoginAPI(host.Resolve<ISimpleLogger>(), config).RefreshToken(78, "cc1", true);
            await Task.Delay(1000); // the first call is refused; the next comes 3 s later
            using var cloud = new Cloud(path => (200, """{"status":0,"data":"cc2"}"""), url);
            // The refreshed token is the reply's data string.
            Assert.Equal("cc2", await refresh);
        }
    }
}
