using Common.Abstractions;
using Common.Authorization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UICore.Authorization;
using UICore.Utils;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Internals;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// Cloud sign-in by account and password. It fills in the remembered login, signs in through
    /// RpcLoginHelper, keeps or forgets the login, and opens the cloud main window.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private const LoginType LOGIN_TYPE = LoginType.EmailOrPhone;
        private readonly Window owner;
        private readonly RpcLoginHelper loginHelper;
        private readonly RpcAutoLoginManager autoLoginManager;
        private readonly IUserManager userManager;

        private string account;
        private bool rememberPwd;
        private bool autoLogin;

        public LoginViewModel(Window owner, RpcLoginHelper loginHelper, RpcAutoLoginManager autoLoginManager, IUserManager userManager)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.loginHelper = loginHelper ?? throw new ArgumentNullException(nameof(loginHelper));
            this.autoLoginManager = autoLoginManager ?? throw new ArgumentNullException(nameof(autoLoginManager));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        }

        public string Account
        {
            get => account;
            set => SetProperty(ref account, value);
        }

        public bool RememberPwd
        {
            get => rememberPwd;
            set => SetProperty(ref rememberPwd, value);
        }

        public bool AutoLogin
        {
            get => autoLogin;
            set => SetProperty(ref autoLogin, value);
        }

        public ICommand LoadedCommand =>
            new AnotherCommandImplementation(Loaded);

        public ICommand LoginCommand =>
            new AnotherCommandImplementation(Login);

        /// <summary>
        /// The parameter is the password box; the remembered password goes into it.
        /// </summary>
        private async void Loaded(object obj)
        {
            try
            {
                var user = await autoLoginManager.LoadUsers();
                Account = user.account;
                RememberPwd = user.remember;
                AutoLogin = user.autoLogin;
                if (user.remember)
                {
                    ((PasswordBox)obj).Password = user.pwd;
                }
            }
            catch (Exception ex)
            {
                Application.Current.ShowWindowsMessageBox(owner, ex.GetFriendlyError());
            }
        }

        /// <summary>
        /// The parameter is the password box. Auto-login implies remembering the password, as the
        /// view's converter shows it. Errors are shown over the login window by the helper.
        /// </summary>
        private void Login(object obj)
        {
            var password = ((PasswordBox)obj).Password;
            var remember = RememberPwd || AutoLogin;
            var auto = AutoLogin;
            var name = Account;
            _ = Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                ILoggedUser user = await loginHelper.LoginAsync(LOGIN_TYPE, name, password);
                if (remember)
                {
                    await autoLoginManager.SaveUser(LOGIN_TYPE, name, password, auto, remember);
                }
                else
                {
                    await autoLoginManager.RemoveUser();
                }
                userManager.AddLoggedUser(user);
            }, owner, null, "LoginWindow_CreateRootDialog", success: () => Application.Current.Invoke(OpenCloudMainWindow));
        }

        /// <summary>
        /// Opened over a running main window (RpcUserManager on a web access error), the login
        /// window is not the main window, so it closes itself here.
        /// </summary>
        private void OpenCloudMainWindow()
        {
            var isMainWindow = Application.Current.MainWindow == owner;
            Application.Current.OpenNewMainWindow<CloudMainWindow, CloudMainWindowViewModel>();
            if (!isMainWindow)
            {
                owner.Close();
            }
        }
    }
}
