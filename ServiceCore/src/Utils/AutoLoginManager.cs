/*
 * Keeps a single AutoLoginUser as JSON in autologin.json under ProgramDataDir. Load, save and
 * delete each run synchronously under one lock and return completed tasks. ChangeAutoLogin chains
 * a load and a save.
 */
using Common.Abstractions;
using Common.Authorization;
using Newtonsoft.Json;
using ServiceCore.Configurations;
using System.IO;
using System.Threading.Tasks;

namespace ServiceCore.Utils
{
    /// <summary>
    /// The remembered login that the client saves, kept in the program's data folder.
    /// </summary>
    public class AutoLoginManager
    {
        public class AutoLoginUser
        {
            public bool IsAutoLogin { get; set; }
            public bool Remember { get; set; }
            public LoginType LoginType { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
        }

        private readonly string path;
        private readonly object locker = new object();

        public AutoLoginManager(IEnvOption<InternalOption> envOption)
        {
            // The path is fixed at construction; a later change of ProgramDataDir is not seen.
            path = Path.Combine(envOption.Get().ProgramDataDir, "autologin.json");
        }

        /// <summary>
        /// The remembered login; with none, one that does not log in.
        /// </summary>
        public Task<AutoLoginUser> LoadUsers()
        {
            lock (locker)
            {
                // With no file, the result has IsAutoLogin false and Username null. A file holding
                // JSON null yields null.
                return Task.FromResult(File.Exists(path) ? JsonConvert.DeserializeObject<AutoLoginUser>(File.ReadAllText(path)) : new AutoLoginUser());
            }
        }

        public Task SaveUser(AutoLoginUser user)
        {
            lock (locker)
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(user));
            }
            return Task.CompletedTask;
        }

        public Task RemoveUser()
        {
            lock (locker)
            {
                // File.Delete does not throw when the file is already gone.
                File.Delete(path);
            }
            return Task.CompletedTask;
        }

        public async Task ChangeAutoLogin(bool autoLogin)
        {
            var user = await LoadUsers();
            // Nothing is written when the flag already matches or no username is stored. With no
            // file, Username is null, so the call is a no-op.
            if (user.IsAutoLogin != autoLogin && user.Username != null)
            {
                user.IsAutoLogin = autoLogin;
                await SaveUser(user);
            }
        }
    }
}
