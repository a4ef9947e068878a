/*
 * Backs up the LiteDB database files into one zip archive, and restores them either from such an
 * archive or from a single database file. GetDbName decides which files take part, based on LAN or
 * cloud mode and, in cloud mode, the current user. Each copy happens only while its IDBStoreage
 * has closed the live database, and the storage is reloaded afterwards. Before a restore replaces
 * anything, the Check methods compare the virtual serial port names stored in the incoming files
 * with ports already in use and throw SerialPortExistException on a clash. Only after that does
 * ReadFileToDb stop the matching port manager, copy the file in and restart the manager.
 */
using Common.Abstractions;
using Common;
using Common.Exceptions;
using ServiceCore.Abstractions;
using ServiceCore.Configurations;
using ServiceCore.DataStoreage;
using ServiceCore.VsPortIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Common.Utils;
using System.IO.Compression;
using System.Runtime.ExceptionServices;

namespace ServiceCore.Utils
{
    public class LiteDBImOrExManager : ILiteDBImOrExManager
    {
        private readonly ISimpleLogger logger;
        private readonly IEnvOption<InternalOption> envOption;
        private readonly IModeManager modeManager;
        private readonly IUserManager userManager;
        public LiteDBImOrExManager(ISimpleLogger logger, IEnvOption<InternalOption> envOption, IModeManager modeManager, IUserManager userManager)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.envOption = envOption ?? throw new ArgumentNullException(nameof(envOption));
            this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        }

        /// <summary>
        /// Always writes the "global" entry. It then writes "cloud" and "local" when the
        /// CLOUD_APP_MODE switch is on, or only "local" under LAN_APP_MODE. These entry names are
        /// the ones ReadDbToTempFile looks up on restore. File.Create replaces any existing file at
        /// fileName.
        /// </summary>
        public void BackupSpInfo(string fileName)
        {
            // GetDbName throws before the archive is created if the mode is unknown or if no user
            // is signed in under cloud mode. In LAN mode cloudDbName is null, so cloudFileName
            // stays null and is never used.
            var (globalDbName, localDbName, cloudDbName) = GetDbName();
            var globalFileName = globalDbName == null ? null : Path.Combine(this.envOption.Get().DataBaseDir, globalDbName);
            var localFileName = localDbName == null ? null : Path.Combine(this.envOption.Get().DataBaseDir, localDbName);
            var cloudFileName = cloudDbName == null ? null : Path.Combine(this.envOption.Get().DataBaseDir, cloudDbName);
            using (var tarFile = File.Create(fileName))
            {
                // leaveOpen is false, so disposing the archive also closes tarFile, and the
                // update-mode archive is written out when it is disposed.
                using (var archiveFile = new ZipArchive(tarFile, ZipArchiveMode.Update, false, Encoding.UTF8))
                {
                    var dbGlobalStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("global");
                    // Each WriteDbToFile call closes and reloads only its own storage, so the
                    // databases go offline one at a time rather than together.
                    WriteDbToFile(globalFileName, archiveFile, dbGlobalStorage, "global");
                    if (GlobalHelper.Default.CheckSwitch("CLOUD_APP_MODE"))
                    {
                        var dbCloudStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("cloud");
                        WriteDbToFile(cloudFileName, archiveFile, dbCloudStorage, "cloud");
                        var dbLocalStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("local");
                        WriteDbToFile(localFileName, archiveFile, dbLocalStorage, "local");
                    }
                    else if (GlobalHelper.Default.CheckSwitch("LAN_APP_MODE"))
                    {
                        var dbLocalStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("local");
                        WriteDbToFile(localFileName, archiveFile, dbLocalStorage, "local");
                    }
                }
            }
        }
        /// <summary>
        /// A ".lanrabex5db" file is treated as an archive. Any other file is copied in as a single
        /// database: in LAN mode it always becomes the local database, and in cloud mode only
        /// ".clouddb" and ".landb" files are handled.
        /// </summary>
        public async Task RestoreSpInfo(string fileName)
        {
            var srcFileName = fileName;
            // The target paths are the live database files under DataBaseDir that the copies
            // overwrite. tarCloudFileName is null in LAN mode.
            var (globalDbName, localDbName, cloudDbName) = GetDbName();
            string tarGlobalFileName = globalDbName == null ? null : Path.Combine(envOption.Get().DataBaseDir, globalDbName);
            string tarLocalFileName = localDbName == null ? null : Path.Combine(envOption.Get().DataBaseDir, localDbName);
            string tarCloudFileName = cloudDbName == null ? null : Path.Combine(envOption.Get().DataBaseDir, cloudDbName);
            var ext = Path.GetExtension(fileName);
            // The extension test is an ordinal, case-sensitive comparison, so a name ending in
            // ".LANRABEX5DB" takes the single-file branch.
            if (ext == ".lanrabex5db")
            {
                using (var archiveFile = ZipFile.OpenRead(fileName))
                {
                    // Each entry is extracted to its own temp file. A missing entry yields null,
                    // which the local and cloud steps below treat as nothing to restore.
                    var srcGlobalFileName = this.ReadDbToTempFile(archiveFile, "global");
                    var srcLocalFileName = this.ReadDbToTempFile(archiveFile, "local");
                    var srcCloudFileName = this.ReadDbToTempFile(archiveFile, "cloud");
                    try
                    {
                        // All port checks run before any database is replaced, so a clash aborts
                        // the restore while every live file is still untouched.
                        if (this.modeManager.CheckLanMode())
                        {
                            await CheckSerialPorts((srcLocalFileName, "local"));
                        }
                        else if (modeManager.CheckCloudMode())
                        {
                            // Both entries feed one check. The ports of both managers are removed
                            // from the system list, and the names from both files are tested
                            // against what remains.
                            await CheckSerialPorts((srcLocalFileName, "local"), (srcCloudFileName, "cloud"));
                            if (!string.IsNullOrEmpty(srcCloudFileName))
                            {
                                // CheckSerialPorts does not count the local manager's virtual
                                // ports as taken, so the cloud file's ports are compared with them
                                // separately here.
                                await CheckVirtualLocalSerialPorts(srcCloudFileName);
                            }
                        }

                        var dbGlobalStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("global");
                        // The global database is restored first and needs nothing stopped
                        // beforehand. GlobalSettingManager is started again once the file has been
                        // reloaded.
                        await ReadFileToDb(srcGlobalFileName, tarGlobalFileName, dbGlobalStorage, () => Task.CompletedTask, async () =>
                        {
                            var gsm = GlobalHelper.Default.AutofacContainerHost.Resolve<GlobalSettingManager>();
                            await gsm.Start();
                        });


                        // In LAN mode a "cloud" entry in the archive is extracted but never
                        // restored. It is only deleted in the finally block.
                        if (this.modeManager.CheckLanMode())
                        {
                            if (!string.IsNullOrEmpty(srcLocalFileName))
                            {
                                var dbLocalStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("local");
                                // Every local virtual port is removed before the copy. Afterwards
                                // the manager is started and Recover is called, and this runs even
                                // when the copy failed (see ReadFileToDb).
                                await ReadFileToDb(srcLocalFileName, tarLocalFileName, dbLocalStorage, () =>
                                {
                                    GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>().RemoveAllVirtualPort();
                                    return Task.CompletedTask;
                                }, async () =>
                                {
                                    var globalPotManager = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>();
                                    await globalPotManager.Start();
                                    await globalPotManager.Recover();
                                });
                            }
                        }
                        else if (modeManager.CheckCloudMode())
                        {
                            if (!string.IsNullOrEmpty(srcLocalFileName))
                            {
                                var dbLocalStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("local");
                                await ReadFileToDb(srcLocalFileName, tarLocalFileName, dbLocalStorage, () =>
                                {
                                    GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>().RemoveAllVirtualPort();
                                    return Task.CompletedTask;
                                }, async () =>
                                {
                                    var globalPotManager = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>();
                                    await globalPotManager.Start();
                                    await globalPotManager.Recover();
                                });
                            }
                            if (!string.IsNullOrEmpty(srcCloudFileName))
                            {
                                var dbCloudStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("cloud");
                                // The cloud restore pauses the cloud port manager instead of
                                // removing its ports, and afterwards it only calls Recover.
                                await ReadFileToDb(srcCloudFileName, tarCloudFileName, dbCloudStorage, () =>
                                {
                                    GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortCloudManager>().PauseStop();
                                    return Task.CompletedTask;
                                }, async () =>
                                {
                                    var globalPotManager = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortCloudManager>();
                                    await globalPotManager.Recover();
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged as a warning and rethrown unchanged, so callers
                        // still see SerialPortExistException or a copy error.
                        this.logger.Warning(ex.Message, "LiteDBImOrExManager", ex);
                        throw;
                    }
                    finally
                    {
                        // The temp copies are deleted whether the restore succeeded or threw.
                        File.Delete(srcGlobalFileName);
                        if (!string.IsNullOrEmpty(srcLocalFileName))
                        {
                            File.Delete(srcLocalFileName);
                        }
                        if (!string.IsNullOrEmpty(srcCloudFileName))
                        {
                            File.Delete(srcCloudFileName);
                        }
                    }
                }
            }
            else
            {
                // In LAN mode any other file, whatever its extension, is copied over the local
                // database. Afterwards the manager is started, but Recover is not called, unlike
                // in the archive path.
                if (this.modeManager.CheckLanMode())
                {
                    await this.CheckSerialPorts((srcFileName, "local"));
                    var dbLocalStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("local");
                    await this.ReadFileToDb(srcFileName, tarLocalFileName, dbLocalStorage, () =>
                    {
                        GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>().RemoveAllVirtualPort();
                        return Task.CompletedTask;
                    }, async () =>
                    {
                        await GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>().Start();
                    });
                }
                else if (modeManager.CheckCloudMode())
                {
                    // A ".clouddb" file replaces the user's cloud database. Its ports must be free
                    // of system ports outside both managers and also of the local manager's
                    // virtual ports.
                    if (Path.GetExtension(srcFileName) == ".clouddb")
                    {
                        await CheckLocalCloudSerialPorts(srcFileName, "cloud");
                        await CheckVirtualLocalSerialPorts(srcFileName);
                        var dbCloudStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("cloud");
                        await ReadFileToDb(srcFileName, tarCloudFileName, dbCloudStorage, () =>
                        {
                            GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortCloudManager>().PauseStop();
                            return Task.CompletedTask;
                        }, async () =>
                        {
                            var globalPotManager = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortCloudManager>();
                            await globalPotManager.Recover();
                        });
                    }
                    else if (Path.GetExtension(srcFileName) == ".landb")
                    {
                        await CheckLocalCloudSerialPorts(srcFileName, "local");
                        await CheckCloudVirtualSerialPorts(srcFileName);
                        var dbLocalStorage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("local");
                        await ReadFileToDb(srcFileName, tarLocalFileName, dbLocalStorage, () =>
                        {
                            GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>().RemoveAllVirtualPort();
                            return Task.CompletedTask;
                        }, async () =>
                        {
                            var globalPotManager = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>();
                            await globalPotManager.Start();
                        });
                    }
                }
            }
        }      
        /// <summary>
        /// Returns the global, local and cloud file names relative to DataBaseDir. In cloud mode
        /// the cloud file is named after the current user's Uid, so a Uid of 42 gives "42.db".
        /// </summary>
        private (string, string, string) GetDbName()
        {
            if (modeManager.CheckLanMode())
            {
                return ("global.db", "locals.db", null);
            }
            else if (modeManager.CheckCloudMode())
            {
                if (userManager.CurrentUser == null)
                {
                    throw new NullReferenceException("CurrentUser is null!!!");
                }
                return ("global.db", "locals.db", $"{userManager.CurrentUser.Uid}.db");
            }
            else
            {
                throw new NotSupportedException("unknown mode.");
            }
        }
        /// <summary>
        /// The names of ports held by the named managers are removed from the system port list. A
        /// clash is any port name stored in a file that is still in the remaining list. Example:
        /// the system reports COM1, COM3 and COM5, the local manager owns COM5, and the file lists
        /// COM3 and COM5. The remaining list is then COM1 and COM3, so the method throws with
        /// "COM3". Entries with a null or empty file are skipped.
        /// </summary>
        private async Task CheckSerialPorts(params (string dbFile, string dbName)[] @params)
        {
            var oldVsPortNames = new List<string>();
            var newVsPortNames = new List<string>();
            foreach (var (dbFile, dbName) in @params)
            {
                if (string.IsNullOrEmpty(dbFile))
                {
                    continue;
                }
                var dbStoreage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>(dbName);
                string[] ss;
                // The storage's concrete type picks the reader for the file. Any other IDBStoreage
                // implementation throws NotSupportedException.
                switch (dbStoreage)
                {
                    case CloudLiteDbStoreage o1:
                        ss = (await o1.ReadVsPortsFromFile(dbFile)).Select(i => i.PortName).ToArray();
                        break;
                    case LiteDbStoreage o2:
                        ss = (await o2.ReadVsPortsFromFile(dbFile)).Select(i => i.PortName).ToArray();
                        break;
                    default:
                        throw new NotSupportedException("Unknown type");
                }
                newVsPortNames.AddRange(ss);
                // dbName also selects whose current virtual ports count as already owned. Only
                // "local" and "cloud" are accepted.
                switch (dbName)
                {
                    case "local":
                        ss = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>().GetVirtualPortNames();
                        break;
                    case "cloud":
                        ss = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortCloudManager>().GetVirtualPortNames();
                        break;
                    default:
                        throw new NotSupportedException("Unknown mode");
                }
                oldVsPortNames.AddRange(ss);
            }
            var isc = SerialPort.GetPortNames().Except(oldVsPortNames);
            var ami = newVsPortNames.Intersect(isc);
            if (ami.Any())
            {
                // The message lists each clashing name once, in NumericStringComparer order.
                throw new SerialPortExistException(string.Join(",", ami.Distinct().OrderBy(i => i, new NumericStringComparer())));
            }
        }
        /// <summary>
        /// Throws if any port stored in the cloud file is already a virtual port of the local
        /// manager. The cast throws InvalidCastException if "cloud" resolves to another storage
        /// type. The message is not sorted.
        /// </summary>
        private async Task CheckVirtualLocalSerialPorts(string dbFile)
        {
            var newv = (await ((CloudLiteDbStoreage)GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("cloud")).ReadVsPortsFromFile(dbFile)).Select(i => i.PortName).ToArray();
            var oldv = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>().GetVirtualPortNames();
            var ami = newv.Intersect(oldv);
            if (ami.Any())
            {
                throw new SerialPortExistException(string.Join(",", ami));
            }
        }
        /// <summary>
        /// The mirror of CheckVirtualLocalSerialPorts: it compares the ports stored in a local
        /// database file with the cloud manager's current virtual ports.
        /// </summary>
        private async Task CheckCloudVirtualSerialPorts(string dbFile)
        {
            var newv = (await ((LiteDbStoreage)GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>("local")).ReadVsPortsFromFile(dbFile)).Select(i => i.PortName).ToArray();
            var oldv = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortCloudManager>().GetVirtualPortNames();
            var ami = newv.Intersect(oldv);
            if (ami.Any())
            {
                throw new SerialPortExistException(string.Join(",", ami));
            }
        }
        /// <summary>
        /// Unlike CheckSerialPorts, this removes the virtual ports of both managers from the system
        /// list. Only ports owned by neither manager count as clashes here. The callers above add
        /// the check against the other manager's ports.
        /// </summary>
        private async Task CheckLocalCloudSerialPorts(string dbFile, string dbName)
        {
            var dbStoreage = GlobalHelper.Default.AutofacContainerHost.ResolveNamed<IDBStoreage>(dbName);
            string[] ss;
            switch (dbStoreage)
            {
                case CloudLiteDbStoreage o1:
                    ss = (await o1.ReadVsPortsFromFile(dbFile)).Select(i => i.PortName).ToArray();
                    break;
                case LiteDbStoreage o2:
                    ss = (await o2.ReadVsPortsFromFile(dbFile)).Select(i => i.PortName).ToArray();
                    break;
                default:
                    throw new NotSupportedException("Unknown type");
            }
            var oldVsPortNames = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>().GetVirtualPortNames();
            var newVsPortNames = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortCloudManager>().GetVirtualPortNames();
            var isc = SerialPort.GetPortNames().Except(oldVsPortNames.Concat(newVsPortNames));
            var ami = ss.Intersect(isc);
            if (ami.Any())
            {
                throw new SerialPortExistException(string.Join(",", ami.Distinct().OrderBy(i => i, new NumericStringComparer())));
            }
        }
        /// <summary>
        /// The finally block reopens the database even when CreateEntryFromFile throws. The entry
        /// is stored uncompressed under the given name.
        /// </summary>
        private void WriteDbToFile(string srcPath, ZipArchive tarFile, IDBStoreage dbStoreage, string name)
        {
            try
            {
                dbStoreage.CloseCurrentDbFile();
                tarFile.CreateEntryFromFile(srcPath, name, CompressionLevel.NoCompression);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                dbStoreage.LoadCurrentDbFile();
            }
        }
        /// <summary>
        /// Returns the path of a new temp file, which the caller must delete, or null when the
        /// archive has no such entry.
        /// </summary>
        private string ReadDbToTempFile(ZipArchive archiveFile, string name)
        {
            var entry = archiveFile.GetEntry(name);
            if (entry == null)
            {
                return null;
            }
            // GetTempFileName already creates an empty file, so the extraction must be allowed to
            // overwrite it.
            var tarPath = Path.GetTempFileName();
            entry.ExtractToFile(tarPath, true);
            return tarPath;
        }
        /// <summary>
        /// The order is: close the database, run beforeExtract, copy, reload the database in
        /// finally, run afterExtract, then rethrow any copy error.
        /// </summary>
        private async Task ReadFileToDb(
            string srcPath,
            string tarPath,
            IDBStoreage dbStoreage,
            Func<Task> beforeExtract,
            Func<Task> afterExtract
            )
        {
            Exception copyError = null;
            try
            {
                dbStoreage.CloseCurrentDbFile();
                // If beforeExtract throws, the storage is still reloaded, but afterExtract is
                // skipped and the exception propagates.
                await beforeExtract();
                // Copy failures are logged and rethrown once afterExtract has run against
                // the old file.
                try
                {
                    this.SafeCopyFile(srcPath, tarPath, true);
                }
                catch (Exception ex)
                {
                    copyError = ex;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                dbStoreage.LoadCurrentDbFile();
            }
            // This runs after the reload, so the restarted services see whichever file is in
            // place, the new one or the old one.
            await afterExtract();
            if (copyError != null)
            {
                // Rethrows the copy error with its original stack trace.
                ExceptionDispatchInfo.Capture(copyError).Throw();
            }
        }

        /// <summary>
        /// isCover lets the copy overwrite the target. Errors are logged and then rethrown to the
        /// caller.
        /// </summary>
        private void SafeCopyFile(string srcPath, string tarPath, bool isCover)
        {
            try
            {
                File.Copy(srcPath, tarPath, isCover);
            }
            catch (Exception ex)
            {
                logger.Error("COPY_FILE_EXCEPTION:", ex);
                throw;
            }
        }
    }
}
