using Common.Abstractions;
using ServiceCore.Configurations;

namespace ServiceCore.DataStoreage
{
    /// <summary>
    /// The LAN ports, in locals.db.
    /// </summary>
    public class LiteDbStoreage : BaseLiteDbStoreage
    {
        public LiteDbStoreage(IEnvOption<InternalOption> envOption) : base(envOption)
        {
        }

        /// <summary>
        /// A fixed file name that does not depend on the user, so LAN ports open without a sign-in.
        /// </summary>
        protected override string CurrentDbFile => InDataBaseDir("locals.db");
    }
}
