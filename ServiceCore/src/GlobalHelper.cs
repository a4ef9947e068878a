/*
 * Process-wide singleton that owns the Autofac container host, exposes the IDispatcher it
 * resolves, and keeps two kinds of named on/off switches. In-memory switches live in a dictionary
 * under one lock and are lost when the process ends. File switches are marker files in a folder
 * under the common application data directory, so any code that checks that folder can see them.
 * Each public in-memory switch method calls a locked Core method and then logs the name and result
 * at Debug level.
 */
using Common.DependencyInjection;
using ServiceCore.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ServiceCore
{
    public class GlobalHelper
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the instance once, on first read,
        /// even under concurrent access.
        /// </summary>
        public static GlobalHelper Default => lazy.Value;

        private object switchLock = new object();
        private IDictionary<string, bool> switches = new Dictionary<string, bool>();

        private readonly string fileSwitchDir;
        private Dictionary<string, FileStream> fileSwitchStreams = new Dictionary<string, FileStream>();
        private readonly object fileSwitchStreamsLocker = new object();

        private static readonly Lazy<GlobalHelper> lazy = new Lazy<GlobalHelper>(() => new GlobalHelper());

        private GlobalHelper()
        {
            // Dispatcher is assigned only inside this callback, from the host's IDispatcher
            // registration, so it stays null until the host invokes the callback.
            this.AutofacContainerHost = new AutofacContainerHost(h =>
            {
                this.Dispatcher = h.Resolve<IDispatcher>();
            });

            var commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData,
                 Environment.SpecialFolderOption.Create);

            this.fileSwitchDir = Path.Combine(commonApplicationData, "FENRINIX", "lanrabex2", "switches");
            if (!Directory.Exists(this.fileSwitchDir))
            {
                Directory.CreateDirectory(this.fileSwitchDir);
            }
        }

        #region Property

        public AutofacContainerHost AutofacContainerHost { get; }

        public IDispatcher Dispatcher { get; private set; }

        #endregion

        #region App Switch

        public bool CheckSwitch(params string[] names)
        {
            var rlt = this.CheckSwitchCore(names);
            this.AutofacContainerHost.Logger.Debug($"CheckSwitch {string.Join(",", names)} {rlt}");
            return rlt;
        }

        public bool SetSwitch(string name)
        {
            var rlt = this.SetSwitchCore(name);
            this.AutofacContainerHost.Logger.Debug($"SetSwitch {name} {rlt}");
            return rlt;
        }

        public bool CloseSwitch(string name)
        {
            var rlt = this.CloseSwitchCore(name);
            this.AutofacContainerHost.Logger.Debug($"CloseSwitch {name} {rlt}");
            return rlt;
        }

        private bool CheckSwitchCore(params string[] names)
        {
            lock (this.switchLock)
            {
                bool rlt = false;
                foreach (var i in names)
                {
                    // Returns true if any listed name is on, and false for an empty list or
                    // unknown names. Example: with {a: true}, names (b, a) gives false and then
                    // true, and once rlt is true the || skips the remaining lookups.
                    rlt = rlt || (this.switches.TryGetValue(i, out var v) && v);
                }
                return rlt;
            }
        }

        /// <summary>
        /// Returns true only when this call turns the switch on, whether the name is new or was
        /// off; false means it was already on.
        /// </summary>
        private bool SetSwitchCore(string name)
        {
            lock (this.switchLock)
            {
                if (this.switches.TryGetValue(name, out var v))
                {
                    if (v)
                    {
                        return false;
                    }
                    else
                    {
                        this.switches[name] = true;
                        return true;
                    }
                }
                else
                {
                    this.switches.Add(name, true);
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns false only when the name exists and is already off; an unknown name returns true
        /// without being added.
        /// </summary>
        private bool CloseSwitchCore(string name)
        {
            lock (this.switchLock)
            {
                if (this.switches.TryGetValue(name, out var v))
                {
                    if (!v)
                    {
                        return false;
                    }
                    else
                    {
                        this.switches[name] = false;
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion

        #region File Switch

        /// <summary>
        /// A file switch is on whenever its file exists, including a file left by an earlier run or
        /// another process; this instance need not hold a stream for it.
        /// </summary>
        public bool CheckFileSwitch(string names)
        {
            return File.Exists(Path.Combine(this.fileSwitchDir, names));
        }

        public bool SetFileSwitch(string name)
        {
            try
            {
                // The created stream stays open in fileSwitchStreams until CloseFileSwitch; if the
                // name is already in the dictionary, Add throws and the method returns false.
                FileStream file = File.Create(Path.Combine(this.fileSwitchDir, name));
                lock (this.fileSwitchStreamsLocker)
                {
                    this.fileSwitchStreams.Add(name, file);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CloseFileSwitch(string name)
        {
            // Deletes the file even if this instance never opened it; File.Delete does nothing for
            // a missing file, so closing an unknown name still returns true.
            lock (this.fileSwitchStreamsLocker)
            {
                if (this.fileSwitchStreams.TryGetValue(name, out var fs))
                {
                    this.fileSwitchStreams.Remove(name);
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
                File.Delete(Path.Combine(this.fileSwitchDir, name));
                return true;
            }
        }

        #endregion


        public static string GetCurrentVersion()
        {
            return typeof(GlobalHelper).Assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>().InformationalVersion;
        }
    }
}
