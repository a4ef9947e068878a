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
        /// <summary>
        /// Every read and write uses this id, so the collection holds at most this one document.
        /// </summary>
        private const int ID = 1;

        public GlobalLiteDbStoreage(IEnvOption<InternalOption> envOption) : base(envOption)
        {
        }

        protected override string CurrentDbFile => InDataBaseDir("global.db");

        /// <summary>
        /// A missing document yields zero and false defaults. Those defaults are not saved until
        /// SetGlobalChannelParams is called.
        /// </summary>
        public Task<ChannelParams> GetGlobalChannelParams() => Task.FromResult(Use(db => db.GetCollection<ChannelParams>(GLOBAL).FindById(ID) ?? new ChannelParams()));

        /// <summary>
        /// Upsert inserts the document on the first save and replaces it after that.
        /// </summary>
        public Task SetGlobalChannelParams(ChannelParams channelParams) => Task.FromResult(Use(db => db.GetCollection<ChannelParams>(GLOBAL).Upsert(ID, channelParams)));
    }
}
