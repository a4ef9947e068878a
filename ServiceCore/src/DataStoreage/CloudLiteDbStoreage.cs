using Common.Abstractions;
using ServiceCore.Configurations;

namespace ServiceCore.DataStoreage
{
    /// <summary>
    /// The cloud ports of the signed-in user, in {uid}.db.
    /// </summary>
    public class CloudLiteDbStoreage : BaseLiteDbStoreage
    {
        private readonly IUserManager userManager;

        public CloudLiteDbStoreage(IEnvOption<InternalOption> envOption, IUserManager userManager) : base(envOption)
        {
            this.userManager = userManager;
        }

        /// <summary>
        /// Null when nobody is signed in, so the base class opens no file. After a user change, the
        /// new user's file is opened only on the next LoadCurrentDbFile.
        /// </summary>
        protected override string CurrentDbFile => userManager.CurrentUser == null ? null : InDataBaseDir($"{userManager.CurrentUser.Uid}.db");
    }
}
