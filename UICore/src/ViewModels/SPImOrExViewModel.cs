/*
 * Backs a window that restores data from a chosen file and backs it up to a new file through
 * ILiteDBImOrExManager. The user first picks a restore file, which is kept in SelectedFilePath.
 * RestoreFile asks for confirmation and then runs the restore inside a progress dialog. BackupFile
 * asks for a target path inside that dialog and then runs the backup. The filters for both file
 * dialogs come from resources chosen by the app-mode switch, and closing sets the owner window's
 * DialogResult.
 */
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UICore.Rpc;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;
using UICore.Wpf.Mvvm.ViewModels;
using Common.Abstractions;
using Common.Configurations;

namespace UICore.ViewModels
{
    public class SPImOrExViewModel : BaseViewModel
    {
        private readonly RpcClientManager rpcClientManager;
        private readonly ISimpleLogger logger;
        private readonly ILiteDBImOrExManager liteDBImOrExManager;
        private readonly ConfigHelper configHelper;

        private string selectedFilePath;
        private Window owner;

        public SPImOrExViewModel(Window owner, RpcClientManager rpcClientManager, ISimpleLogger logger, ILiteDBImOrExManager liteDBImOrExManager, ConfigHelper configHelper)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.liteDBImOrExManager = liteDBImOrExManager ?? throw new ArgumentNullException(nameof(liteDBImOrExManager));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
        }

        /// <summary>
        /// Each read of a command property builds a new command object that wraps the matching
        /// private handler.
        /// </summary>
        public ICommand SelectImportFileCommand =>
            new AnotherCommandImplementation(SelecFile);

        public ICommand RestoreCommand =>
            new AnotherCommandImplementation(RestoreFile);

        public ICommand BackupCommand =>
            new AnotherCommandImplementation(BackupFile);

        public ICommand LoadedCommand =>
            new AnotherCommandImplementation(Loaded);

        public ICommand ClosingCommand =>
            new AnotherCommandImplementation(OnClosing);

        public string SelectedFilePath
        {
            get => selectedFilePath;
            set => SetProperty(ref selectedFilePath, value);
        }

        private void Loaded(object obj)
        {
        }

        private void SelecFile(object obj)
        {
            // Passing true selects the restore filter for the current mode. SelectedFilePath
            // changes only when the dialog returns true, so cancelling keeps the previous path.
            OpenFileDialog ofd = new()
            {
                Filter = GetFileFilter(true),
            };
            if (ofd.ShowDialog() == true)
            {
                SelectedFilePath = ofd.FileName;
            }
        }

        private void RestoreFile(object obj)
        {
            // The confirmation comes before the empty-path check, so with no file selected the
            // user is still asked and then nothing happens.
            if (Application.Current.ShowWindowsConfirm(owner,
                (string)Application.Current.FindResourceSafe("Restor_Confirm"), "") == MessageBoxResult.OK)
            {
                if (string.IsNullOrEmpty(SelectedFilePath))
                {
                    return;
                }

                // The progress-dialog call runs on a thread-pool task. Its last argument is a
                // callback that shows the restore success message.
                Task.Run(() =>
                {
                    Application.Current.ShowNotMainProgressDialogTask(async () =>
                    {
                        // SelectedFilePath is read when this delegate runs, not when the command
                        // fires.
                        await liteDBImOrExManager.RestoreSpInfo(SelectedFilePath);
                    }, owner, null, "SPImportExportWindow_CreateRootDialog", null, null, null, true, true, false, null, () =>
                    {
                        Application.Current.ShowWindowsMessageBox(Application.Current.FindResourceSafe<string>("Sp_Import_Export_Restore_Success"),
                                           "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    });
                });
            }
        }

        private void BackupFile(object obj)
        {
            Task.Run(() =>
            {
                Application.Current.ShowNotMainProgressDialogTask(async () =>
                {
                    // Calling GetFileFilter with no argument gives the backup filter, which is the
                    // same in both modes.
                    SaveFileDialog sfd = new()
                    {
                        Filter = GetFileFilter(),
                    };
                    if (sfd.ShowDialog() == true)
                    {
                        var foldPath = sfd.FileName;
                        // BackupSpInfo runs synchronously inside Task.Run. The success message is
                        // shown only after it returns, and it is not shown if the save dialog is
                        // cancelled.
                        await Task.Run(new Action(() =>
                        {
                            liteDBImOrExManager.BackupSpInfo(foldPath);
                        }));

                        Application.Current.ShowWindowsMessageBox(Application.Current.FindResourceSafe<string>("Sp_Import_Export_Backup_Success"),
                                           "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }, owner, null, "SPImportExportWindow_CreateRootDialog", null, null, null, true, true, false, null, null);
            });
        }
        private void OnClosing(object obj)
        {
            // In WPF, setting DialogResult closes a window that was opened with ShowDialog, and it
            // throws InvalidOperationException if the window was not opened as a dialog.
            owner.DialogResult = true;
        }

        /// <summary>
        /// CLOUD_APP_MODE is checked first, so it wins when both switches are on. With hasLegacy
        /// true the restore filter for the mode is returned, and with false the shared backup
        /// filter is returned. With neither switch on, NotSupportedException is thrown and no file
        /// dialog opens.
        /// </summary>
        private string GetFileFilter(bool hasLegacy = false)
        {
            if (GlobalHelper.Default.CheckSwitch("CLOUD_APP_MODE"))
            {
                return hasLegacy ?
                       Application.Current.FindResourceSafe<string>("Sp_Import_Export_Restore_File_Filter_Restore_Cloud")
                    : Application.Current.FindResourceSafe<string>("Sp_Import_Export_Restore_File_Filter_Backup");
            }
            else if (GlobalHelper.Default.CheckSwitch("LAN_APP_MODE"))
            {
                return hasLegacy ?
                       Application.Current.FindResourceSafe<string>("Sp_Import_Export_Restore_File_Filter_Restore_Local")
                    : Application.Current.FindResourceSafe<string>("Sp_Import_Export_Restore_File_Filter_Backup");
            }
            throw new NotSupportedException("unknown mode");
        }
    }
}
