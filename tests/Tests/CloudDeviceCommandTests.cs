/*
 * Calls the service's cloud commands through the generated CloudDeviceCommandClient over
 * Service.Channel. The first test starts a local Cloud server that answers two API paths, points
 * the service's urls config at it and signs a user in on the service. It then checks both the
 * parsed answer and the request the service sent: path, token and traceId headers, and one body
 * field. The second test drives AddSingleVsPortChannel streams, with pings and a delete on one
 * call and a port creation that fails on another, and then checks that nothing is left at index 3.
 */
using Common.Abstractions;
using Common.Configurations;
using Common.Models.APIResult;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Device;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The service's cloud commands, called with the generated client on 127.0.0.1, with a cloud
    /// server in the test.
    /// </summary>
    public class CloudDeviceCommandTests
    {
        /// <summary>
        /// Built over Service.Channel, the connection the other test classes use as well.
        /// </summary>
        private readonly CloudDeviceCommand.CloudDeviceCommandClient cloudClient = new CloudDeviceCommand.CloudDeviceCommandClient(Service.Channel);

        /// <summary>
        /// Asserts that a message arrives within 10 s, where MoveNext false would mean the stream
        /// ended, and returns it.
        /// </summary>
        private static async Task<CommandResult> Next(AsyncDuplexStreamingCall<AddSingleVsPortChannelRequest, CommandResult> call)
        {
            Assert.True(await call.ResponseStream.MoveNext().WaitAsync(TimeSpan.FromSeconds(10)));
            return call.ResponseStream.Current;
        }

        /// <summary>
        /// Checks the one request made to path: Assert.Single fails on none or on several, the
        /// token header must be tok1, traceId must equal the expected value, and the body's field
        /// must deep-equal value, with the body shown on failure.
        /// </summary>
        private static void AssertSent(Cloud cloud, string path, string field, JToken value)
        {
            // A device status load that an earlier login left pending may come in between.
            var r = Assert.Single(cloud.Requests, q => q.Path == path);
            Assert.Equal("tok1", r.Headers["token"]);
            Assert.Equal("NDI=", r.Headers["traceId"]);
            Assert.True(JToken.DeepEquals(value, JObject.Parse(r.Body)[field]), r.Body);
        }

        [Fact]
        public async Task DevicesAndProjectsComeFromTheCloudWithTheSignedInUser()
        {
            // The local cloud answers by path with a status and a body; any other path gets 404
            // with an empty body.
            using var cloud = new Cloud(path => path switch
            {
                "/fenrinixCloud/dev/getAllDeviceList" => (200, """{"status":0,"data":{"total":1,"list":[{"devid":"D0001","name":"pump","groupId":7,"groupName":"plant","mac":"AA:BB","onlineStatus":1}]}}"""),
                "/fenrinixCloud/projectInfo/queryProjectList" => (200, """{"status":0,"data":{"total":1,"list":[{"id":7,"projectName":"plant","groupList":[{"id":70,"title":"hall","projectId":7,"projectName":"plant","childrens":[{"id":71,"title":"line","projectId":7,"projectName":"plant"}]}]}]}}"""),
                _ => (404, "")
            });
            // Both CloudAPI and CertAPI point at the local cloud, so the service's requests land
            // there.
            Service.Host.Resolve<ConfigHelper>().Set("urls", new UrlsConfig { CloudAPI = cloud.Url, CertAPI = cloud.Url });
            var users = Service.Host.Resolve<IUserManager>();
            // Signs the user in on the service directly with token tok1, which AssertSent expects
            // in the token header.
            users.AddLoggedUser(new LoginByPasswordResult { Uid = 42, UTtoken = "tok1", Account = "ann" });
            try
            {
                var devices = (await cloudClient.CloudApi_GetAllDeviceListAsync(new CloudApi_GetAllDeviceListRequest { Token = "tok1", GetTrans = true, ProjectId = 7 })).Data.Unpack<CloudApi_GetAllDeviceListRequestResult>();
                var d = devices.List.Single();
                // Each value traces back to the JSON above: total 1, devid D0001, name pump,
                // groupId 7, groupName plant, mac AA:BB, onlineStatus 1.
                Assert.Equal((1L, "D0001", "pump", 7L, "plant", "AA:BB", 1L), (devices.Total, d.Devid, d.Name, d.GroupId, d.GroupName, d.MacRaw, d.OnlineStatus));
                // ProjectId 7 in the request must reach the cloud as projectId 7 in the body.
                AssertSent(cloud, "/fenrinixCloud/dev/getAllDeviceList", "projectId", 7);

                var projects = (await cloudClient.CloudApi_GetAllProjectsAsync(new CloudApi_GetAllProjectsRequest { Token = "tok1", QueryGroupListStatus = 1 })).Data.Unpack<CloudApi_GetAllProjectsResult>();
                var p = projects.Projects.Single();
                // The project's one group, hall, has one child, line, taken from groupList and
                // childrens in the JSON.
                Assert.Equal((7L, "plant", "hall", "line"), (p.Id, p.ProjectName, p.Groups.Single().Title, p.Groups.Single().Childrens.Single().Title));
                AssertSent(cloud, "/fenrinixCloud/projectInfo/queryProjectList", "queryGroupListStatus", 1);
            }
            finally
            {
                // Logout runs even when an assert fails, so the signed-in user does not stay on
                // the service for later tests.
                users.Logout();
            }
            // With nobody signed in and no token, the same call returns State 20002.
            Assert.Equal(20002, (await cloudClient.CloudApi_GetAllProjectsAsync(new CloudApi_GetAllProjectsRequest())).State);
        }

        [Fact]
        public async Task ASessionAnswersPingsAndEndsWithStop()
        {
            using (var call = cloudClient.AddSingleVsPortChannel())
            {
                for (var i = 0; i < 2; i++)
                {
                    // Each ping with Index 3 is answered Created, and this is checked twice.
                    await call.RequestStream.WriteAsync(new AddSingleVsPortChannelRequest { Type = AddSingleVsPortChannelRequestType.Ping, VsPortParams = Any.Pack(new Empty()), Param = Any.Pack(new Empty()), Index = 3 });
                    Assert.Equal((int)AddVsPortChannelState.Created, (await Next(call)).State);
                }
                await call.RequestStream.WriteAsync(new AddSingleVsPortChannelRequest { Type = AddSingleVsPortChannelRequestType.DeletePort });
                // DeletePort is answered Stop, after which the server ends the response stream, so
                // MoveNext gives false.
                Assert.Equal((int)AddVsPortChannelState.Stop, (await Next(call)).State);
                Assert.False(await call.ResponseStream.MoveNext().WaitAsync(TimeSpan.FromSeconds(10)));
            }

            // The open is answered Created, then the port's channel starts; here the virtual port
            // cannot be made (no WinForms, no driver), so the open fails with its error State and
            // the session ends.
            using (var call = cloudClient.AddSingleVsPortChannel())
            {
                // The CreatePort request names device D0001 and port COM61 and uses the same Index
                // 3.
                await call.RequestStream.WriteAsync(new AddSingleVsPortChannelRequest
                {
                    Type = AddSingleVsPortChannelRequestType.CreatePort,
                    Param = Any.Pack(new MqttClient2VsPortChannelRequest { Sn = "D0001", RemoteType = RemoteType.SerialDevice, PortName = "COM61" }),
                    Index = 3
                });
                Assert.Equal((int)AddVsPortChannelState.Created, (await Next(call)).State);
                var failed = await Next(call);
                // The failure comes as State 20002 with an error text starting with the
                // start-handler message, and then Stop ends the session.
                Assert.Equal(20002, failed.State);
                Assert.StartsWith("start handler failed!", failed.Error);
                Assert.Equal((int)AddVsPortChannelState.Stop, (await Next(call)).State);
                Assert.False(await call.ResponseStream.MoveNext().WaitAsync(TimeSpan.FromSeconds(10)));
            }
            // Afterwards nothing remains at index 3 or under COM61: the check reports not created,
            // GetSingelVsPort gives 21004, and the port list lacks COM61.
            Assert.False((await cloudClient.CheckSingelVsPortCreatedAsync(new CheckSingelVsPortCreatedRequest { Index = 3 })).Data.Unpack<CheckSingelVsPortCreatedRequestResult>().Created);
            Assert.Equal(21004, (await cloudClient.GetSingelVsPortAsync(new GetSingelVsPortRequest { Index = 3 })).State);
            var ports = (await cloudClient.QueryVsPortsByPageAsync(new QueryVsPortsByPageRequest { PageIndex = 1, PageSize = 100 })).Data.Unpack<QueryVsPortsByPageRequestResult>();
            Assert.DoesNotContain(ports.Data, d => d.PortName == "COM61");
        }
    }
}
