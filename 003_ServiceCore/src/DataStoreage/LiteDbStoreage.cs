using Common.Abstractions;
using ServiceCore.Configurations;

namespace ServiceCore.DataStoreage
{
    /// <summary>
    /// The LAN ports, in locals.db.
    /// </summary>
    public class LiteDbStoreage : BaseLiteDbStoreage
    {
        private readonly IEnvOption<InternalOption> envOption;

        public LiteDbStoreage(IEnvOption<InternalOption> envOption)
        {
            this.envOption = envOption;
        }

        protected override string CurrentDbFile => InDataBaseDir(envOption, "locals.db");
    }
}
