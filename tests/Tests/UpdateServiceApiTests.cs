/*
 * Drives UpdateServiceAPI against a local stub server. CheckUpdate sends the current version as a
 * query parameter and parses the JSON reply, and the static helpers then judge that reply against
 * running versions.
 */
using Common.Abstractions;
using Common.AutoUpdate;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class UpdateServiceApiTests
    {
        [Fact]
        public async Task CheckUpdateAsksTheServerAndItsAnswerDecides()
        {
            // The stub answers any path with 200 and the same JSON body.
            using var cloud = new Cloud(path => (200, """{"version":"Lanrabex 1.10.0","versionNum":"v1.10.0","path":"http://127.0.0.1/l.exe","advice":1}"""));
            var api = new UpdateServiceAPI(TestHost.Container().Resolve<ISimpleLogger>());

            var r = await api.CheckUpdate(cloud.Url + "/lanrabex/version", "v1.9.2");
            // The version argument is appended to the given URL as a version query parameter.
            Assert.Equal("/lanrabex/version?version=v1.9.2", cloud.Requests.Single().Path);
            Assert.Equal(("Lanrabex 1.10.0", "v1.10.0", "http://127.0.0.1/l.exe", 1), (r.Version, r.VersionNum, r.Path, r.Advice));

            // As UpdateManager judges the answer against the running informational version.
            Assert.True(UpdateServiceAPI.CheckVersionNewer(r.VersionNum, "1.9.2+5e1f"));
            // A running 1.10.0 with a build suffix matches v1.10.0 and is not reported as older.
            Assert.False(UpdateServiceAPI.CheckVersionNewer(r.VersionNum, "1.10.0+5e1f"));
            Assert.False(UpdateServiceAPI.CheckIfDownload(r.Advice, r.VersionNum, "1.9.2", true));
            // With advice 1 and the flag true, a 1.9.2 install is not told to download, while
            // 0.9.2 is.
            Assert.True(UpdateServiceAPI.CheckIfDownload(r.Advice, r.VersionNum, "0.9.2", true));
        }
    }
}
