/*
 * Signs a user in through one of three remote login calls. LoginHelper only picks the call from
 * the LoginType and hands back the result as ILoggedUser without storing it. LoginHelper2 makes
 * the same calls, passes each result to the user manager, and only when the manager accepts it
 * registers device and group numbers for MQTT and then asks the cloud and local port managers to
 * recover. Auto-login replays saved credentials the same way, but only in cloud mode and only for
 * saved password-based types.
 */
using Common;
using Common.Abstractions;
using Common.Authorization;
using Common.CloudAPIs;
using Common.Models.APIResult;
using ServiceCore.Utils;
using ServiceCore.VsPortIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ServiceCore.Authorization
{
	/// <summary>
	/// Keeps no state beyond its three injected dependencies, and the constructor rejects null for
	/// each of them.
	/// </summary>
	public class LoginHelper
	{
        private const string LOG_GROUP = "login";
        private readonly ISimpleLogger simpleLogger;
        private readonly CertAPI certAPI;
        private readonly CCLoginAPI cCLoginAPI;

        public LoginHelper(
			CertAPI certAPI,
			CCLoginAPI cCLoginAPI,
			ISimpleLogger simpleLogger)
		{
			this.certAPI = certAPI ?? throw new ArgumentNullException(nameof(certAPI));
			this.cCLoginAPI = cCLoginAPI ?? throw new ArgumentNullException(nameof(cCLoginAPI));
			this.simpleLogger = simpleLogger ?? throw new ArgumentNullException(nameof(simpleLogger));
        }


        /// <summary>
        /// Returns the API task directly. LoginType.Phone goes to the verification-code login, so
        /// key is a code there, not a password. Any other value, including an undefined integer
        /// cast to LoginType, throws NotSupportedException at the call itself, before any task
        /// exists.
        /// </summary>
        public Task<ILoggedUser> LoginAsync(LoginType loginType, string account, string key)
        {
            switch (loginType)
            {
                case LoginType.EmailOrPhone:
                    return this.EmailOrPhoneLogin2(account, key);
                case LoginType.Phone:
                    return this.PhoneLogin2(account, key);
                case LoginType.UserName:
                    return this.UserNameLogin(account, key);
                default:
                    throw new NotSupportedException($"No login type with the value of {loginType}!");
            }
        }

        private async Task<ILoggedUser> EmailOrPhoneLogin2(string account, string key)
        {
            this.simpleLogger.Debug("Login start" + nameof(this.EmailOrPhoneLogin2), LOG_GROUP);
            LoginByPasswordResult user = await this.certAPI.LoginByPasswordToMpAsync(account, key);
            return user;
        }

        private async Task<ILoggedUser> PhoneLogin2(string account, string key)
        {
            this.simpleLogger.Debug("Login start" + nameof(this.PhoneLogin2), LOG_GROUP);
            LoginByVercodeResult user = await this.certAPI.LoginByVercodeToMpAsync(account, key);
            return user;
        }

        private async Task<ILoggedUser> UserNameLogin(string account, string key)
        {
            this.simpleLogger.Debug("Login start" + nameof(this.UserNameLogin), LOG_GROUP);
            LoginByCcUserResult user = await this.cCLoginAPI.LoginByPassword(account, key);
            return user;
        }

    }

	/// <summary>
	/// Unlike LoginHelper, a successful login here also changes user-manager state, device
	/// registration and MQTT event handlers.
	/// </summary>
	public class LoginHelper2
	{
		private readonly IModeManager modeManager;
		private readonly ISimpleLogger logger;
		private readonly IUserManager userManager;
		private readonly CertAPI certApi;
		private readonly CCLoginAPI cCLoginAPI;
		private readonly AutoLoginManager autoLoginManager;
		private readonly IDeviceManager deviceManager;
		private readonly VsPortCloudManager vsPortCloudManager;
		private readonly VsPortManager vsPortManager;
		private readonly IMqttManager mqttManager;

		public LoginHelper2(
			IModeManager modeManager,
		    ISimpleLogger logger,
			IUserManager userManager,
			CertAPI certApi,
			CCLoginAPI cCLoginAPI,
			AutoLoginManager autoLoginManager,
			IDeviceManager deviceManager,
			VsPortCloudManager vsPortCloudManager,
			VsPortManager vsPortManager,
			IMqttManager mqttManager
			)
		{
			this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
			this.certApi = certApi ?? throw new ArgumentNullException(nameof(certApi));
			this.cCLoginAPI = cCLoginAPI ?? throw new ArgumentNullException(nameof(cCLoginAPI));
			this.autoLoginManager = autoLoginManager ?? throw new ArgumentNullException(nameof(autoLoginManager));
			this.deviceManager = deviceManager ?? throw new ArgumentNullException(nameof(deviceManager));
			this.vsPortCloudManager = vsPortCloudManager ?? throw new ArgumentNullException(nameof(vsPortCloudManager));
			this.vsPortManager = vsPortManager ?? throw new ArgumentNullException(nameof(vsPortManager));
			this.mqttManager = mqttManager ?? throw new ArgumentNullException(nameof(mqttManager));
		}

		public async Task<LoginByPasswordResult> LoginByPasswordToMpAsync(string username, string password)
		{
			LoginByPasswordResult user = await this.certApi.LoginByPasswordToMpAsync(username, password);
			// AddLoggedUser decides whether setup runs. When it returns false the user is still
			// returned, but no MQTT registration or port recovery happens. The three awaits run in
			// order, so an exception in InitMqtt skips both Recover calls and reaches the caller.
			bool res = this.userManager.AddLoggedUser(user);
			if (res)
			{
				await this.InitMqtt();
				await this.vsPortCloudManager.Recover();
				await this.vsPortManager.Recover();
			}
			return user;
		}

		/// <summary>
		/// Same flow as the password login, with a verification code in place of the password.
		/// </summary>
		public async Task<LoginByVercodeResult> LoginByVercodeToMp(string username, string verificationCode)
		{
			LoginByVercodeResult user = await this.certApi.LoginByVercodeToMpAsync(username, verificationCode);
			bool res = this.userManager.AddLoggedUser(user);
			if (res)
			{
				await this.InitMqtt();
				await this.vsPortCloudManager.Recover();
				await this.vsPortManager.Recover();
			}
			return user;
		}

		/// <summary>
		/// Same flow, but against the CC login API, with phoneNum as that API's account.
		/// </summary>
		public async Task<LoginByCcUserResult> LoginByPassword(string phoneNum, string pwd)
		{
			LoginByCcUserResult user = await this.cCLoginAPI.LoginByPassword(phoneNum, pwd);
			bool res = this.userManager.AddLoggedUser(user);
			if (res)
			{
				await this.InitMqtt();
				await this.vsPortCloudManager.Recover();
				await this.vsPortManager.Recover();
			}
			return user;
		}

		/// <summary>
		/// Returns with no login when not in cloud mode, when the saved settings have auto-login
		/// off, or when the saved type is anything but EmailOrPhone or UserName.
		/// </summary>
		public async Task AutoLoginUser()
		{
			if (this.modeManager.CheckCloudMode() == false)
			{
				return;
			}
			var tmp = await this.autoLoginManager.LoadUsers();
			if (tmp.IsAutoLogin == false)
			{
				return;
			}
			if (tmp.LoginType != LoginType.EmailOrPhone && tmp.LoginType != LoginType.UserName)
			{
				return;
			}
			// The discard arm cannot be reached after the guard above. Exceptions from either API
			// call pass out of AutoLoginUser.
			ILoggedUser user = tmp.LoginType switch
			{
				LoginType.EmailOrPhone => await this.certApi.LoginByPasswordToMpAsync(tmp.Username, tmp.Password),
				LoginType.UserName => await this.cCLoginAPI.LoginByPassword(tmp.Username, tmp.Password),
				_ => throw new ArgumentException()
			};
			// Only InitMqtt follows a successful add on this path. Neither Recover call is made.
			bool loginRes = this.userManager.AddLoggedUser(user);
			if (loginRes)
			{
				await this.InitMqtt();
			}
		}

		public Task<string> SendVerificationCodeAsync(string emailOrPhoneNumber)
		{
			return this.certApi.SendVerificationCodeAsync(emailOrPhoneNumber);
		}

		/// <summary>
		/// Builds one registration list from the device serial numbers followed by each transfer
		/// group's VirtualDeviceNo. For example, two devices and one group register three numbers
		/// in one call. It then adds an OnConnected handler to the MQTT manager.
		/// </summary>
		private async Task InitMqtt()
		{
			var devices = await this.deviceManager.LoadDevSn();
			GetTransGroupListResult groups = await this.deviceManager.LoadAllTransGroup();
			var array = devices.Concat(groups.List.Select(i => i.VirtualDeviceNo)).ToArray();
			await this.deviceManager.RegisterDevices(array);
			this.mqttManager.OnConnected += (s, e) =>
			{
				// The handler does not wait. On each connect it schedules LoadAllDeviceStatus to
				// run 3000 ms later and returns at once, and the resulting task is discarded.
				Task.Delay(3000).ContinueWith(t => this.vsPortCloudManager.LoadAllDeviceStatus());
			};
		}
	}
}
