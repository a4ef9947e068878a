using Common.Abstractions;
using Common.CloudAPIs;
using Common.Events;
using Common.Models.APIResult;
using Common.Rpc.Grpc.Event;
using Prism.Events;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceCore.Authorization
{
    /// <summary>
    /// The service's signed-in cloud user, held in memory. While someone is signed in the token
    /// is refreshed every hour: a new token goes out as service event 0xC, a refused or failed
    /// refresh as event 6 with its text.
    /// </summary>
    public class UserManager : IUserManager, IDisposable
    {
        private static readonly TimeSpan REFRESH_INTERVAL = TimeSpan.FromHours(1);

        private readonly ISimpleLogger logger;
        private readonly CertAPI certAPI;
        private readonly CCLoginAPI cCLoginAPI;
        private readonly ServiceEvent serviceEvent;
        private readonly Timer timer;
        private volatile ILoggedUser currentUser;

        public UserManager(ISimpleLogger logger, CertAPI certAPI, CCLoginAPI cCLoginAPI, IEventAggregator eventAggregator)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.certAPI = certAPI ?? throw new ArgumentNullException(nameof(certAPI));
            this.cCLoginAPI = cCLoginAPI ?? throw new ArgumentNullException(nameof(cCLoginAPI));
            this.serviceEvent = eventAggregator.GetEvent<ServiceEvent>();
            // The first tick comes one hour after construction, then every hour. The callback
            // blocks a pool thread until the refresh ends; failures inside the try are published,
            // not thrown.
            this.timer = new Timer(_ => RefreshToken().GetAwaiter().GetResult(), null, REFRESH_INTERVAL, REFRESH_INTERVAL);
        }

        public ILoggedUser CurrentUser => currentUser;

        public bool AddLoggedUser(ILoggedUser user)
        {
            // Replaces any earlier user without a check, so this always returns true.
            currentUser = user;
            return true;
        }

        public void Logout()
        {
            currentUser = null;
        }

        internal async Task RefreshToken()
        {
            // Read once into a local, so a Logout during the await cannot make the user null
            // halfway through the refresh.
            var user = currentUser;
            if (user == null)
            {
                return;
            }
            try
            {
                string token;
                if (user is LoginByCcUserResult byCcUser)
                {
                    // The new CC token is stored back on the user, so the next refresh sends it.
                    // Other users keep their UToken after the cert refresh, and that token is what
                    // gets published.
                    token = byCcUser.Token = await cCLoginAPI.RefreshToken(user.Uid, user.UToken, true);
                }
                else
                {
                    await certAPI.RefreshAsync(user.UToken, true);
                    token = user.UToken;
                }
                serviceEvent.Publish(new ServiceEventArgs(ServiceEventArgs.API_TOKEN_CHANGED_EVENT_TYPE, new UpdateTokenData { Token = token }));
            }
            catch (Exception ex)
            {
                logger.Warning("refresh token failed", nameof(UserManager), ex);
                serviceEvent.Publish(new ServiceEventArgs(ServiceEventArgs.ERROR_INFO_EVENT_TYPE, new ErrorInfoData { ErrorInfo = ex.Message }));
            }
        }

        public void Dispose() => timer.Dispose();
    }
}
