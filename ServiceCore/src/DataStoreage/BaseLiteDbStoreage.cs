using LiteDB;
using ServiceCore.Abstractions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceCore.DataStoreage
{
    /// <summary>
    /// A LiteDB file kept open until CloseCurrentDbFile; every operation takes the lock, so a
    /// closed file is never written.
    /// </summary>
    public abstract class BaseLiteDbStoreage : IDBStoreage
    {
        protected const string VSPORTS = "vsports";

        protected readonly object locker = new object();
        private readonly Common.Abstractions.IEnvOption<Configurations.InternalOption> envOption;
        private LiteDatabase database;

        protected BaseLiteDbStoreage(Common.Abstractions.IEnvOption<Configurations.InternalOption> envOption)
        {
            this.envOption = envOption;
        }

        /// <summary>
        /// The file the store opens now; null when there is none (no cloud user).
        /// </summary>
        protected abstract string CurrentDbFile { get; }

        public void CloseCurrentDbFile()
        {
            lock (locker)
            {
                database?.Dispose();
                database = null;
            }
        }

        public void LoadCurrentDbFile()
        {
            lock (locker)
            {
                database?.Dispose();
                // With no current file the database stays null. Disposing first keeps a single
                // open handle per store.
                database = CurrentDbFile == null ? null : new LiteDatabase(new ConnectionString { Filename = CurrentDbFile });
            }
        }

        protected T Use<T>(System.Func<LiteDatabase, T> action)
        {
            lock (locker)
            {
                // The file is opened lazily on first use. Monitor locks are re-entrant, so calling
                // LoadCurrentDbFile under the lock cannot deadlock. If CurrentDbFile is null, the
                // action receives null.
                if (database == null)
                {
                    LoadCurrentDbFile();
                }
                return action(database);
            }
        }

        public Task<List<VsPortModel>> GetVsPorts() => Task.FromResult(Use(db => db.GetCollection<VsPortModel>(VSPORTS).FindAll().ToList()));

        public Task AddVsPort(VsPortModel model) => Task.FromResult(Use(db => db.GetCollection<VsPortModel>(VSPORTS).Insert(model)));

        public Task UpdateVsPort(string oldName, VsPortModel model) => Task.FromResult(Use(db =>
        {
            var c = db.GetCollection<VsPortModel>(VSPORTS);
            // PortName is the document id, so the old entry must go before the insert. This also
            // lets a port be renamed.
            c.Delete(oldName);
            return c.Insert(model);
        }));

        /// <summary>
        /// Returns how many of the names were actually removed; unknown names add nothing.
        /// </summary>
        public Task DeleteVsPorts(IEnumerable<string> names) => Task.FromResult(Use(db => names.Count(n => db.GetCollection<VsPortModel>(VSPORTS).Delete(n))));

        /// <summary>
        /// The ports stored in another database file, which is opened read-only.
        /// </summary>
        public Task<IEnumerable<VsPortModel>> ReadVsPortsFromFile(string dbFile)
        {
            // A separate read-only connection outside the lock, so the store's open file is left
            // alone. ToList finishes reading before the connection is disposed.
            using var db = new LiteDatabase(new ConnectionString { Filename = dbFile, ReadOnly = true });
            return Task.FromResult<IEnumerable<VsPortModel>>(db.GetCollection<VsPortModel>(VSPORTS).FindAll().ToList());
        }

        protected string InDataBaseDir(string name) => Path.Combine(envOption.Get().DataBaseDir, name);
    }
}
