/*
 * Holds the current logged-in user in memory and keeps it in step with service events. The
 * constructor subscribes to ServiceEvent twice with filters: UpdateUtToken events refresh the
 * token on the current login result, and WebAccessError events reopen the login window.
 * AddLoggedUser sets the user, and Logout clears it before asking the RPC user client to log out.
 */
using Common.Abstractions;
using Common.Events;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Threading;
using UICore.Rpc;
using UICore.ViewModels;
using UICore.Views;
using UICore.Wpf;

namespace UICore.Authorization
{
    public class RpcUserManager : IUserManager
    {
        private const string LOG_GROUP = "RpcUserManager";
        private readonly ISimpleLogger logger;
        private readonly RpcClientManager rpcClientManager;
        private ILoggedUser currentUser;

        public RpcUserManager(
            ISimpleLogger logger,
            RpcClientManager rpcClientManager,
            IEventAggregator eventAggregator)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            // Both subscriptions run on background threads and hold a strong reference to this
            // manager, so the handlers stay registered for as long as the aggregator does.
            eventAggregator.GetEvent<ServiceEvent>().Subscribe(OnTokenUpdate, ThreadOption.BackgroundThread, true, e => e.EventType == Common.Rpc.Grpc.Event.EventType.UpdateUtToken);
            eventAggregator.GetEvent<ServiceEvent>().Subscribe(OnLoginFailInfo, ThreadOption.BackgroundThread, true, e => e.EventType == Common.Rpc.Grpc.Event.EventType.WebAccessError);

        }

        public ILoggedUser CurrentUser => currentUser;

        public bool AddLoggedUser(ILoggedUser user)
        {
            // user is dereferenced for logging, so a null user throws here before currentUser
            // changes; otherwise the method always returns true.
            logger.Information("Add Logged User " + user.Account, LOG_GROUP);
            this.currentUser = user;
            // A login ends the logout that CloudMainWindow began, so the next logout can run.
            GlobalHelper.Default.CloseSwitch("Logout_Flag");
            return true;
        }

        public void Logout()
        {
            // The null-conditional lets Logout log even when no user is set, and currentUser is
            // cleared before the remote call, so a failed LogoutAsync still leaves no local user.
            logger.Information("Logout User " + currentUser?.Account, LOG_GROUP);
            this.currentUser = null;

            // GetResult blocks the calling thread until the RPC logout completes and rethrows its
            // failure.
            this.rpcClientManager.GetUserCommandClient().
                    LogoutAsync().GetAwaiter().GetResult();
        }

        private void OnTokenUpdate(ServiceEventArgs eventArgs)
        {
            // Only these three login result types get the new token, unpacked from the payload as
            // UpdateTokenData; any other user type, or no user, leaves the event ignored.
            if (this.currentUser is Common.Models.APIResult.LoginByPasswordResult byPassword)
            {
                byPassword.UTtoken = eventArgs.OriginalData.Unpack<Common.Rpc.Grpc.Event.UpdateTokenData>().Token;
            }
            else if (this.currentUser is Common.Models.APIResult.LoginByVercodeResult byVercode)
            {
                byVercode.UTtoken = eventArgs.OriginalData.Unpack<Common.Rpc.Grpc.Event.UpdateTokenData>().Token;
            }
            else if (this.currentUser is Common.Models.APIResult.LoginByCcUserResult byCcUser)
            {
                byCcUser.Token = eventArgs.OriginalData.Unpack<Common.Rpc.Grpc.Event.UpdateTokenData>().Token;
            }
        } 

        private void OnLoginFailInfo(ServiceEventArgs eventArgs)
        {
            // The handler runs on a background thread, so opening the login window is handed to
            // Application.Current.Invoke at Normal dispatcher priority.
            Application.Current.Invoke(() =>
            {
                Application.Current.OpenNewWindow<LoginWindow, LoginViewModel>();
                string errorinfo = eventArgs.OriginalData.Unpack<Common.Rpc.Grpc.Event.ErrorInfoData>().ErrorInfo;

            },DispatcherPriority.Normal);
               

        }
    }
}
