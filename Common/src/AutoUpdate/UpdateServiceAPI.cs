using Common.Abstractions;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.AutoUpdate
{
    /// <summary>
    /// Asks the update server for the newest version.
    /// </summary>
    public class UpdateServiceAPI
    {
        private const string DEFAULT_API_PATH = "https://update-api.example/lanrabex/version";

        private readonly ISimpleLogger logger;

        public UpdateServiceAPI(ISimpleLogger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The server's newest version, or null when it names none.
        /// </summary>
        public async Task<UpdateCheckResult> CheckUpdate(string apiPath, string version)
        {
            var url = $"{(string.IsNullOrEmpty(apiPath) ? DEFAULT_API_PATH : apiPath)}?version={Uri.EscapeDataString(version)}";
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            var text = await client.GetStringAsync(url);
            logger.Debug($"update check {version}: {text}", nameof(UpdateServiceAPI));
            return JsonConvert.DeserializeObject<UpdateCheckResult>(text);
        }

        /// <summary>
        /// Whether versionNum is above the running version; text that is no version is not newer.
        /// </summary>
        public static bool CheckVersionNewer(string versionNum, string currentVersion)
        {
            return TryParse(versionNum, out var remote) && TryParse(currentVersion, out var current) && remote > current;
        }

        /// <summary>
        /// Advice 0 asks every older version to update; with checkMajor a new major version is
        /// taken as well.
        /// </summary>
        public static bool CheckIfDownload(int advice, string versionNum, string currentVersion, bool checkMajor = default)
        {
            if (advice == 0)
            {
                return true;
            }
            return checkMajor && TryParse(versionNum, out var remote) && TryParse(currentVersion, out var current) && remote.Major > current.Major;
        }

        private static bool TryParse(string text, out Version version)
        {
            version = null;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            text = text.TrimStart('v', 'V').Split('+', '-')[0];
            return Version.TryParse(text, out version);
        }
    }

    /// <summary>
    /// The update server's answer: Advice 0 for an update to take, 1 for one that may wait.
    /// </summary>
    public class UpdateCheckResult
    {
        public string Version { get; set; }
        public string VersionNum { get; set; }
        public string Path { get; set; }
        public int Advice { get; set; }
    }
}
