using Common.Abstractions;
using ServiceCore.Configurations;
using System.Threading.Tasks;

namespace ServiceCore.DataStoreage
{
    /// <summary>
    /// The global channel settings, in global.db; defaults until they are first saved.
    /// </summary>
    public class GlobalLiteDbStoreage : BaseLiteDbStoreage
    {
        private const string GLOBAL = "global";
        private const int ID = 1;

        private readonly IEnvOption<InternalOption> envOption;

        public GlobalLiteDbStoreage(IEnvOption<InternalOption> envOption)
        {
            this.envOption = envOption;
        }

        protected override string CurrentDbFile => InDataBaseDir(envOption, "global.db");

        public Task<ChannelParams> GetGlobalChannelParams() => Task.FromResult(Use(db => db.GetCollection<ChannelParams>(GLOBAL).FindById(ID) ?? new ChannelParams()));

        public Task SetGlobalChannelParams(ChannelParams channelParams) => Task.FromResult(Use(db => db.GetCollection<ChannelParams>(GLOBAL).Upsert(ID, channelParams)));
    }
}
