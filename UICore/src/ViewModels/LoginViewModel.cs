using Common.Abstractions;
using Common.Authorization;
using Common.Configurations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UICore.Authorization;
using UICore.CloudAPIs;
using UICore.Configurations;
using UICore.Utils;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Internals;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// Cloud sign-in by email or phone and password, phone and verification code (the certificate
    /// logins, "cert_login" in login.json) or user name and password ("cc_login"). It fills in the
    /// remembered login, signs in through RpcLoginHelper, keeps or forgets the login with its type,
    /// and opens the cloud main window.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private readonly Window owner;
        private readonly RpcLoginHelper loginHelper;
        private readonly RpcCertAPI certAPI;
        private readonly RpcAutoLoginManager autoLoginManager;
        private readonly IUserManager userManager;

        private LoginType loginType;
        private string account;
        private string verificationCode;
        private bool rememberPwd;
        private bool autoLogin;

        public LoginViewModel(Window owner, RpcLoginHelper loginHelper, RpcCertAPI certAPI, RpcAutoLoginManager autoLoginManager, IUserManager userManager, ConfigHelper configHelper)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.loginHelper = loginHelper ?? throw new ArgumentNullException(nameof(loginHelper));
            this.certAPI = certAPI ?? throw new ArgumentNullException(nameof(certAPI));
            this.autoLoginManager = autoLoginManager ?? throw new ArgumentNullException(nameof(autoLoginManager));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            var config = configHelper.GetJsonFileConfigAsync<LoginConfig>("login").GetAwaiter().GetResult() ?? new LoginConfig();
            CertLogin = config.CertLoginEnable == true;
            CCLogin = config.CCLoginEnable == true;
            loginType = CertLogin ? LoginType.EmailOrPhone : LoginType.UserName;
        }

        public bool CertLogin { get; }

        public bool CCLogin { get; }

        public LoginType LoginType
        {
            get => loginType;
            set => SetProperty(ref loginType, value, () => RaisePropertyChanged(nameof(IsCodeLogin)));
        }

        /// <summary>
        /// The phone login takes a verification code, sent on request, in place of the password.
        /// </summary>
        public bool IsCodeLogin => loginType == LoginType.Phone;

        public string VerificationCode
        {
            get => verificationCode;
            set => SetProperty(ref verificationCode, value);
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

        public ICommand SendCodeCommand =>
            new AnotherCommandImplementation(SendCode);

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
                if (user.loginType != LoginType.Operator)
                {
                    LoginType = user.loginType;
                }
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
            var type = LoginType;
            var password = IsCodeLogin ? VerificationCode : ((PasswordBox)obj).Password;
            var remember = RememberPwd || AutoLogin;
            var auto = AutoLogin;
            var name = Account;
            _ = Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                ILoggedUser user = await loginHelper.LoginAsync(type, name, password);
                if (remember)
                {
                    await autoLoginManager.SaveUser(type, name, password, auto, remember);
                }
                else
                {
                    await autoLoginManager.RemoveUser();
                }
                userManager.AddLoggedUser(user);
            }, owner, null, "LoginWindow_CreateRootDialog", success: () => Application.Current.Invoke(OpenCloudMainWindow));
        }

        private void SendCode(object obj)
        {
            var name = Account;
            _ = Application.Current.ShowNotMainProgressDialogTask(() => certAPI.SendVerificationCodeAsync(name), owner, null, "LoginWindow_CreateRootDialog");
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
