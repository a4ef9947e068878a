/*
 * Wraps the WPF Application with helpers that move work onto the UI thread and build windows,
 * dialogs and message boxes. Invoke is the shared gate: resource lookups, window creation, dialog
 * display and message boxes go through it, so most helpers can be called from worker threads.
 * Windows and view models come from the Autofac container on GlobalHelper.Default and are paired
 * by CreateWindowAndVM, which the window openers call first. The progress task helpers run a fixed
 * sequence: checks, a named "load" switch, a MaterialDesign DialogHost progress dialog, then error
 * reporting. WpfUIHelper's static DialogHosts set decides whether a progress dialog may appear.
 */
using Autofac.Core;
using Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using UICore.Wpf.Controls.Dialogs;
using UICore.Wpf.Internals;
using UICore.Utils;
using System.Windows.Controls;
using UICore.Wpf.Abstractions;
using MaterialDesignThemes.Wpf;
using UICore.Wpf.Mvvm;
using UICore;
using Autofac;

namespace UICore.Wpf
{
    /// <summary>
    /// Tracks DialogHost instances in a shared static set; only hosts present in DialogHosts are
    /// seen by these checks and by the progress dialog helpers below.
    /// </summary>
    public static class WpfUIHelper
    {
        public static bool IsDialogOpen(object dialogIdentifier)
        {
            // A null identifier matches every host, so the answer comes from whichever host the
            // HashSet enumerates first, and HashSet enumeration order is not defined.
            var dialogHost = DialogHosts.FirstOrDefault(dh => dialogIdentifier == null || Equals(dh.Identifier, dialogIdentifier));
            // No matching host, including an empty set, raises ArgumentNullException instead of
            // returning false.
            if (dialogHost == null)
            {
                throw new ArgumentNullException("dialogHost");
            }
            return dialogHost.IsOpen;
        }

        /// <summary>
        /// True when at least one host in the set is open; an empty set gives false.
        /// </summary>
        public static bool IsAnyDialogOpen()
        {
            return DialogHosts.Count(dh => dh.IsOpen) > 0;
        }

        /// <summary>
        /// Shared by all callers through this static field; HashSet has no locking, and the readers
        /// in this file query it inside Invoke on the UI thread.
        /// </summary>
        public static HashSet<DialogHost> DialogHosts = new HashSet<DialogHost>();
    }

    public static class ApplicationExtensions
    {
        /// <summary>
        /// Runs action synchronously on the application's UI thread and returns after it finishes;
        /// an exception thrown by action reaches the caller in both branches.
        /// </summary>
        public static void Invoke(this Application app, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (app.Dispatcher.CheckAccess())
            {
                // We're already on the UI thread, so just invoke the action and be done with it.
                action.Invoke();
                return;
            }

            // From any other thread this blocks until the dispatcher has run action.
            app.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Function form of Invoke; the result is handed back to the calling thread, and the
        /// dispatcher checked here is Application.Current's.
        /// </summary>
        public static T Invoke<T>(this Application app, Func<T> action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                return action.Invoke();
            }

            return Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Casts the found resource to T, so a resource of another type raises
        /// InvalidCastException.
        /// </summary>
        public static T FindResourceSafe<T>(this Application app, object resourceKey)
        {
            return (T)FindResourceSafe(app, resourceKey);
        }

        /// <summary>
        /// Does the lookup on the UI thread; FindResource throws
        /// ResourceReferenceKeyNotFoundException when no dictionary holds the key, so callers such
        /// as the Msg_Timeout lookups need that key to exist.
        /// </summary>
        public static object FindResourceSafe(this Application app, object resourceKey)
        {
            return Invoke(app, delegate
            {
                object result = app.FindResource(resourceKey);
                return result;
            });
        }

        /// <summary>
        /// Overload with no fallback: a missing key leaves resource null and returns false.
        /// </summary>
        public static bool TryFindResourceSafe(this Application app, object resourceKey, out object resource)
        {
            return TryFindResourceSafe(app, resourceKey, out resource, null);
        }

        public static bool TryFindResourceSafe(this Application app, object resourceKey, out object resource, object @default)
        {
            // TryFindResource returns null for a missing key, so a missing key and a key whose
            // value is null look the same here.
            resource = Invoke(app, () => app.TryFindResource(resourceKey));
            // The default stands in for both cases; with the key missing and default "X", resource
            // becomes "X" and the method returns true, so true means a non-null value was
            // produced, not that the key exists.
            if (resource == null) resource = @default;
            return resource != null;
        }

        /// <summary>
        /// Builds the pair through CreateWindowAndVM and shows the window modelessly, returning as
        /// soon as it is shown.
        /// </summary>
        public static (TWindow result,TViewModel vm) OpenNewWindow<TWindow, TViewModel>(this Application app, Parameter[] winParameters = null,params Parameter[] vmParameters
            ) where TWindow : Window where TViewModel : BaseViewModel
        {
            var item = app.CreateWindowAndVM<TWindow, TViewModel>(winParameters, vmParameters);
            Debug.Assert(item.Item1 != null);
            item.Item1.Show();

            return item;
        }

        /// <summary>
        /// Modal variant that blocks until the dialog closes; isCancel receives ShowDialog's
        /// result, which is the window's DialogResult, so true means the dialog set DialogResult to
        /// true.
        /// </summary>
        public static (TWindow result,TViewModel vm) OpenNewWindowDialog<TWindow, TViewModel>(this Application app, out bool? isCancel,
            Window owner = null,Parameter[] winParameters = null, Parameter[] vmParameters = null) where TWindow : Window where TViewModel : BaseViewModel
        {
            var item = app.CreateWindowAndVM<TWindow, TViewModel>(winParameters, vmParameters);
            isCancel = app.Invoke(() =>
            {
                // With an owner, the dialog is centred over that window and stays above it.
                if (owner != null)
                {
                    item.Item1.Owner = owner;
                    item.Item1.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                };
                return item.Item1.ShowDialog();
            });

            return item;
        }

        /// <summary>
        /// Guarded modal variant keyed by dialogSwitch: when GlobalHelper.Default.SetSwitch refuses
        /// the key, no window is created, isCancel is false and the returned tuple is (null, null),
        /// so callers must check the window before using it.
        /// </summary>
        public static (TWindow result, TViewModel vm) OpenNewWindowDialog<TWindow, TViewModel>(this Application app,string dialogSwitch, out bool? isCancel,
            Window owner = null, Parameter[] winParameters = null, params Parameter[] vmParameters) where TWindow : Window where TViewModel : BaseViewModel
        {
            if (GlobalHelper.Default.SetSwitch(dialogSwitch))
            {
                try
                {
                    var item = app.CreateWindowAndVM<TWindow, TViewModel>(winParameters, vmParameters);
                    isCancel = app.Invoke(() =>
                    {
                        if (owner != null)
                        {
                            item.Item1.Owner = owner;
                            item.Item1.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        };
                        return item.Item1.ShowDialog();
                    });

                    GlobalHelper.Default.CloseSwitch(dialogSwitch);
                    return item;
                }
                finally
                {
                    // The finally block calls CloseSwitch even when window creation or ShowDialog
                    // throws, so a failed dialog does not leave the key set.
                    GlobalHelper.Default.CloseSwitch(dialogSwitch);
                }
               
            }
            isCancel = false;
            return default;
        }

        /// <summary>
        /// Replaces the main window: the new window is opened and assigned to MainWindow before the
        /// old one is closed, so MainWindow always refers to an open window between the two steps.
        /// </summary>
        public static (TWindow result,TViewModel vm) OpenNewMainWindow<TWindow,TViewModel>(this Application app) where TWindow : Window where TViewModel : BaseViewModel
        {
            var oldWin = app.MainWindow;
            var winDetail = app.OpenNewWindow<TWindow,TViewModel>();
            app.MainWindow = winDetail.result;

            if (oldWin != null)
            {
                // Close raises Closing while any handler attached by an earlier call of this
                // method is still in place, so the old window's view model is disposed before the
                // handler is removed.
                oldWin.Close();
                oldWin.Closing -= MainWindow_Closing;
                oldWin = null;

                GC.Collect(3, GCCollectionMode.Optimized);
            }

            
            // With this handler attached, the new main window disposes its view model however it
            // is closed.
            app.MainWindow.Closing += MainWindow_Closing;

            // The local function captures nothing, so each call attaches and removes the same
            // handler method; a DataContext that is not IDisposable is left alone.
            void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
                (((Window)sender)?.DataContext as IDisposable)?.Dispose();
            }

            return winDetail;
        }

        /// <summary>
        /// Resolves TWindow on the UI thread so the window belongs to that dispatcher, then
        /// resolves TViewModel on the calling thread with the caller's parameters plus a
        /// NamedParameter "owner" bound to the new window, so a view model constructor parameter
        /// named owner receives it. Only the DataContext assignment is marshalled back to the UI
        /// thread.
        /// </summary>
        public static (TWindow win, TViewModel vm) CreateWindowAndVM<TWindow, TViewModel>(this Application app, Parameter[] winParameters = null,Parameter[] vmParameters = null)
            where TWindow : Window where TViewModel : BaseViewModel
        {
            var winParams = winParameters ?? Enumerable.Empty<Parameter>().ToArray();
            var item1 = app.Invoke(() => GlobalHelper.Default.AutofacContainerHost.Resolve<TWindow>(winParams));

            var vmParams = vmParameters ?? Enumerable.Empty<Parameter>().ToArray();
            // The owner parameter is appended last; with two vmParameters, vmP holds three and the
            // window is the third.
            var vmP = vmParams.Concat(new Parameter[] { new NamedParameter("owner", item1) }).ToArray();
                
            var item2 = GlobalHelper.Default.AutofacContainerHost.Resolve<TViewModel>(vmP);
            app.Invoke(() => item1.DataContext = item2);
            Debug.Assert(item1 != null);

            return (item1, item2);
        }

        /// <summary>
        /// Resolves the control and its view model on the calling thread without Invoke, so the
        /// control belongs to that thread's dispatcher; no owner parameter is passed.
        /// </summary>
        public static (TControl win, TViewModel vm) CreateControlAndVM<TControl, TViewModel>(this Application app
            ) where TControl : UserControl where TViewModel : BaseViewModel
        {
            var item1 = GlobalHelper.Default.AutofacContainerHost.Resolve<TControl>();

            var item2 = GlobalHelper.Default.AutofacContainerHost.Resolve<TViewModel>();
            item1.DataContext = item2;

            return (item1, item2);
        }

        /// <summary>
        /// Null is ignored. A ProgressDialog goes through CloseProgress, which also re-enables the
        /// main window; any other element runs DialogHost's close command with false as its
        /// parameter, targeted at the element so it closes the host that contains it.
        /// </summary>
        public static void CloseDialog(this Application app, IInputElement dialog)
        {
            if (dialog is null) return;
            if (dialog is ProgressDialog)
            {
                app.CloseProgress(dialog as ProgressDialog);
                return;
            }

            app.Invoke(() => DialogHost.CloseDialogCommand.Execute(false, dialog));
        }

        /// <summary>
        /// Runs func on the calling thread and swallows its exceptions: a TaskCanceledException
        /// maps to the Msg_Timeout resource and calls timeOut, and any other exception maps to
        /// GetFriendlyError or to otherException's text. Reporting happens in finally, so exception
        /// receives the original error and text before the message box opens over the main window.
        /// </summary>
        public static void ShowWhenThrowError(this Application app, Action func
            , Action timeOut = null,Func<Exception,string> otherException = null,Action<Exception,string> exception = null)
        {
            string errorMessage = null;
            Exception cuEx = null;
            try
            {
                func();
            }
            catch (System.Threading.Tasks.TaskCanceledException e)
            {
                cuEx = e;

                errorMessage = (string)app.FindResourceSafe("Msg_Timeout");
                if (timeOut != null) timeOut();
            }
            catch (Exception e)
            {
                cuEx = e;

                if (otherException == null)
                {
                    errorMessage = e.GetFriendlyError();
                }
                else
                {
                    errorMessage = otherException(e);
                }
            }
            finally
            {
                // An empty string from otherException suppresses both the callback and the message
                // box, so a caller can handle chosen errors silently.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    if (exception != null) exception(cuEx, errorMessage);
                    app.ShowMainWindowsMessageBox(errorMessage);
                }
            }
        }

        /// <summary>
        /// Shows a ProgressDialog on the DialogHost with the given identifier ("RootDialog" by
        /// default) and disables the main window until CloseProgress runs. It shows nothing and
        /// returns null when a host in DialogHosts already has a dialog open or the
        /// GlobalConstant.DIALOGs switch is set.
        /// </summary>
        public static ProgressDialog ShowProgressDialog(this Application app, object dialogIdentifier = null)
        {
#pragma warning disable CS8625 // 无法将 null 字面量转换为非 null 的引用类型。
            var id = dialogIdentifier ?? "RootDialog";
#pragma warning restore CS8625 // 无法将 null 字面量转换为非 null 的引用类型。
            ProgressDialog pd = null;

            // Invoke is synchronous, so pd is assigned before the return below reads it.
            app.Invoke(() =>
            {
                if (!WpfUIHelper.IsAnyDialogOpen() && !GlobalHelper.Default.CheckSwitch(GlobalConstant.DIALOGs))
                {
                    pd = GlobalHelper.Default.AutofacContainerHost.Resolve<ProgressDialog>();
                    Application.Current.MainWindow.IsEnabled = false;
                    // DialogHost.Show returns a task that completes when the dialog closes; it is
                    // not awaited, so this method returns while the dialog is still open.
                    DialogHost.Show(pd, id);
                }
            });

            return pd;
        }

        /// <summary>
        /// Order: beforeFunc, confirmation, the "load" switch, progress dialog, a 1000 ms delay,
        /// then task. Returns false only when one of the first three steps stops it. Once task has
        /// started it returns true, whether task succeeded or threw.
        /// </summary>
        public static async Task<bool> ShowProgressDialogTask(this Application app,Func<Task> task,
            Func<Task<bool>> beforeFunc = null, object dialogIdentifier = null, Action timeOut = null, Func<Exception,string> otherException = null, Action<Exception,string> errAction = null,
            bool showError = true,bool showProgress = true,bool showConfirm = false,string confirmTask = null)
        {
            ProgressDialog pd = null;
            string errorMessage = null;
            Exception _exception = null;
            bool loading = false;

            try
            {
                if (beforeFunc != null)
                {
                    // ConfigureAwait(false) lets the rest of the method continue on a pool thread,
                    // which is why every UI step after this goes through Invoke-based helpers.
                    if (!await beforeFunc().ConfigureAwait(false)) return false;
                }

                if (showConfirm)
                {
                    // This throw is inside the try, so the general catch handles it: a missing
                    // confirmTask is reported as an error message and the method returns true.
                    if (string.IsNullOrEmpty(confirmTask)) throw new ArgumentNullException(nameof(confirmTask));
                    // On an OKCancel box, closing it with the window's close button also yields
                    // Cancel.
                    if (MessageBoxResult.Cancel == app.ShowWindowsConfirm(confirmTask)) return false;
                }

                // Only one task holding "load" runs at a time; a second call returns false without
                // running func, and leaves the switch to the task that holds it.
                if (!(loading = GlobalHelper.Default.SetSwitch("load"))) return false;

                // pd stays null when a dialog is already open, and the task still runs, just
                // without a visible progress dialog.
                if (showProgress) pd = app.ShowProgressDialog(dialogIdentifier);
                // The delay also runs when showProgress is false, so every started task begins at
                // least a second after the switch is taken.
                await Task.Delay(1000).ConfigureAwait(false);

                await task().ConfigureAwait(false);
                return true;
            }
            catch (TaskCanceledException e)
            {
                _exception = e;

                // A timeout still returns true; the caller learns of it only through timeOut,
                // errAction and the message box.
                errorMessage = app.FindResourceSafe<string>("Msg_Timeout");
                timeOut?.Invoke();
                return true;
            }
            catch(Exception e)
            {
                _exception = e;

                if (otherException == null)
                {
                    errorMessage = e.GetFriendlyError();
                }
                else
                {
                    errorMessage = otherException(e);
                }

                return true;
            }
            finally
            {
                // CloseDialog returns at once for a null pd, so a skipped progress dialog needs no
                // check here; closing first re-enables the main window before the error box opens
                // over it.
                if (showProgress) app.CloseDialog(pd);

                // With showError false, errAction is skipped as well as the message box.
                if (!string.IsNullOrEmpty(errorMessage) && showError)
                {
                    if (errAction != null) errAction?.Invoke(_exception, errorMessage);
                    app.ShowMainWindowsMessageBox(errorMessage);
                }

                // Released last, and only by the call that took it; MessageBox.Show blocks, so no
                // new task can take the switch while the error is on screen.
                if (loading) GlobalHelper.Default.CloseSwitch("load");
            }
        }

        /// <summary>
        /// Same flow as ShowProgressDialogTask, but it disables owner instead of the main window,
        /// ignores the DIALOGs switch, returns false on failure and shows errors over owner.
        /// success runs after cleanup whenever func ran and errorMessage is empty, including when
        /// otherException returned an empty string. Its exceptions are logged, not thrown.
        /// </summary>
        public static async Task<bool> ShowNotMainProgressDialogTask(this Application app, Func<Task> func,Window owner,
            Func<Task<bool>> beforeFunc = null, object dialogIdentifier = null, Action timeOut = null, Func<Exception, string> otherException = null,
            Action<Exception,string> exception = null,
            bool showError = true, bool showProgress = true, bool useConfirm = false, string confirmInfo = null,Action success = null)
        {
            // Owner-scoped copy of ShowProgressDialog: it disables owner instead of the main
            // window and checks only the hosts in DialogHosts.
            ProgressDialog ShowOwnerProgressDialog(object identifier = null)
            {
                var id = identifier ?? "RootDialog";
                ProgressDialog dialog = null;

                app.Invoke(() =>
                {
                    if (!WpfUIHelper.IsAnyDialogOpen())
                    {
                        dialog = GlobalHelper.Default.AutofacContainerHost.Resolve<ProgressDialog>();
                        owner.IsEnabled = false;
                        DialogHost.Show(dialog, id);
                    }
                });

                return dialog;
            }

            // Mirrors CloseDialog but sends a ProgressDialog to CloseOwnerProgress, so owner is
            // re-enabled instead of the main window.
            void CloseOwnerDialog(IInputElement dialog)
            {
                if (dialog is null) return;
                if (dialog is ProgressDialog)
                {
                    CloseOwnerProgress(dialog as ProgressDialog);
                    return;
                }

                app.Invoke(() => DialogHost.CloseDialogCommand.Execute(false, dialog));
            }

            void CloseOwnerProgress(ProgressDialog dialog)
            {
                if (dialog is null) return;

                app.Invoke(() =>
                {
                    DialogHost.CloseDialogCommand.Execute(false, dialog);
                    owner.IsEnabled = true;
                });
            }

            ProgressDialog pd = null;
            string errorMessage = null;
            Exception _exception = null;
            // As in ShowProgressDialogTask, loading records that this call took the switch, and it
            // also decides whether success may run.
            bool loading = false;

            try
            {
                if (beforeFunc != null)
                {
                    if (!await beforeFunc().ConfigureAwait(false)) return false;
                }

                if (useConfirm)
                {
                    // The general catch handles this throw, so a missing confirmInfo is reported
                    // as an error and the method returns false.
                    if (string.IsNullOrEmpty(confirmInfo)) throw new ArgumentNullException(nameof(confirmInfo));
                    if (MessageBoxResult.Cancel == app.ShowWindowsConfirm(confirmInfo)) return false;
                }

                if (!(loading = GlobalHelper.Default.SetSwitch("load"))) return false;

                if (showProgress) pd = ShowOwnerProgressDialog(dialogIdentifier);
                await Task.Delay(1000).ConfigureAwait(false);

                await func();
                return true;
            }
            catch(TaskCanceledException e)
            {
                _exception = e;

                errorMessage = app.FindResourceSafe<string>("Msg_Timeout");
                timeOut?.Invoke();
                // Here a timeout returns false, unlike ShowProgressDialogTask.
                return false;
            }
            catch(Exception e)
            {
                _exception = e;

                if (otherException == null)
                {
                    errorMessage = e.GetFriendlyError();
                }
                else
                {
                    errorMessage = otherException(e);
                }

                return false;
            }
            finally
            {
                if (showProgress) CloseOwnerDialog(pd);

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // The callback runs whenever there is a message, even with showError false,
                    // unlike ShowProgressDialogTask.
                    if (exception != null)
                    {
                        exception(_exception, errorMessage);
                    }

                    if (showError)
                    {
                        app.ShowWindowsMessageBox(owner, errorMessage);
                    }
                }

                // The switch is released before success runs, so success may start another task
                // that takes "load".
                if (loading) GlobalHelper.Default.CloseSwitch("load");

                try
                {
                    // loading is false when beforeFunc, the confirm box or a switch already held
                    // stopped the call, so success runs only after func was started and left no
                    // message.
                    if (loading && string.IsNullOrEmpty(errorMessage))
                    {
                        success?.Invoke();
                    }
                }
                catch(Exception e)
                {
                    GlobalHelper.Default.AutofacContainerHost.Logger.Error(e, "ShowNotMainProgressDialogTask error");
                }
            }
        }

        /// <summary>
        /// ShowNotMainProgressDialogTask under the names the cloud views pass: uniqueKey is the
        /// dialog identifier, exCallback the exception callback, canClose showError,
        /// isCheckSocketConn showProgress and completeCallback success. The progress dialog has no
        /// buttons, so saveButtonKey and failureButtonKey name none.
        /// </summary>
        public static Task<bool> ShowNotMainProgressDialogTask(this Application app, Func<Task> func, Window owner, Func<Task<bool>> beforeFunc, object uniqueKey,
            Action<Exception, string> exCallback, bool canClose, string saveButtonKey = null, string failureButtonKey = null, bool isCheckSocketConn = true, Action completeCallback = null)
            => app.ShowNotMainProgressDialogTask(func, owner, beforeFunc, uniqueKey, exception: exCallback, showError: canClose, showProgress: isCheckSocketConn, success: completeCallback);

        /// <summary>
        /// ShowNotMainProgressDialogTask with verification as beforeFunc, title as the dialog
        /// identifier and exceptionhandling as the exception callback. A cancelled token stops
        /// func before it starts and reads as a timeout.
        /// </summary>
        public static Task<bool> ShowNotMainProgressDialogTask(this Application app, Func<Task> func, Window owner, Func<Task<bool>> verification, object title,
            CancellationToken? cancellationToken, Action<Exception, string> exceptionhandling)
            => app.ShowNotMainProgressDialogTask(cancellationToken is null ? func : () => Task.Run(func, cancellationToken.Value), owner, verification, title, exception: exceptionhandling);

        /// <summary>
        /// Undoes ShowProgressDialog in one dispatcher call: it closes the dialog and re-enables
        /// the main window. A null dialog, which ShowProgressDialog returns when it showed nothing,
        /// leaves the main window as it is.
        /// </summary>
        public static void CloseProgress(this Application app, ProgressDialog dialog)
        {
            if (dialog is null) return;

            app.Invoke(() =>
                        {
                            DialogHost.CloseDialogCommand.Execute(false, dialog);
                            Application.Current.MainWindow.IsEnabled = true;
                        }
                    );
        }

        /// <summary>
        /// Parents the box to MainWindow so it is modal to that window; by default the caption is
        /// empty and the icon is Asterisk.
        /// </summary>
        public static void ShowMainWindowsMessageBox(this Application app, string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Asterisk)
        {
            app.Invoke(() => MessageBox.Show(app.MainWindow,message, caption, button, icon));
        }

        /// <summary>
        /// No owner is passed, so the box is not parented to any window.
        /// </summary>
        public static void ShowWindowsMessageBox(this Application app, string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Asterisk)
        {
            app.Invoke(() => MessageBox.Show(message, caption, button, icon));
        }

        /// <summary>
        /// Same as above but parented to the given owner, as ShowNotMainProgressDialogTask uses for
        /// its errors.
        /// </summary>
        public static void ShowWindowsMessageBox(this Application app, Window owner, string message, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Asterisk)
        {
            app.Invoke(() => MessageBox.Show(owner,message, caption, button, icon));
        }

        /// <summary>
        /// Returns OK or Cancel from a box parented to MainWindow.
        /// </summary>
        public static MessageBoxResult ShowWindowsConfirm(this Application app, string message, string caption = "")
        {
            return app.ShowWindowsConfirm(app.MainWindow,message, caption);
        }

        public static MessageBoxResult ShowWindowsConfirm(this Application app, Window owner, string message, string caption = "")
        {
            return app.Invoke(() => MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel));
        }

        /// <summary>
        /// Returns Yes or No from a box parented to MainWindow.
        /// </summary>
        public static MessageBoxResult ShowWindowsYesNo(this Application app, string message, string caption = "")
        {
            return app.ShowWindowsYesNo(app.MainWindow,message, caption);
        }

        public static MessageBoxResult ShowWindowsYesNo(this Application app, Window owner, string message, string caption = "")
        {
            return app.Invoke(() => MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo));
        }

        /// <summary>
        /// Returns Yes, No or Cancel from a box parented to MainWindow.
        /// </summary>
        public static MessageBoxResult ShowWindowsYesNoCancel(this Application app, string message, string caption = "")
        {
            return app.ShowWindowsYesNoCancel(app.MainWindow,message, caption);
        }

        public static MessageBoxResult  ShowWindowsYesNoCancel(this Application app,Window owner, string message, string caption = "")
        {
            return app.Invoke(() => MessageBox.Show(owner, message, caption, MessageBoxButton.YesNoCancel));
        }

        /// <summary>
        /// Appends the language dictionary from this assembly; for example, lang "en-US" loads
        /// Wpf/Resources/Language/en-us.xaml. Later merged dictionaries win on lookup, so its keys
        /// override earlier dictionaries with the same keys. Each call adds one more dictionary and
        /// removes none.
        /// </summary>
        public static void SetLanguage(this Application app,string lang)
        {
            ResourceDictionary resource = new ResourceDictionary();
            resource.Source = new Uri(@"\UICore;component\Wpf\Resources\Language\" + lang.ToLower() + ".xaml", UriKind.Relative);
            app.Resources.MergedDictionaries.Add(resource);
            // Only the calling thread's UI culture changes, and new CultureInfo throws
            // CultureNotFoundException for an unknown name after the dictionary has already been
            // added.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);

            // Refreshes the message box button labels from the newly merged strings.
            SetMessageBoxLang(app);
        }

        /// <summary>
        /// All seven MessageBoxManager_* keys must be present in the merged dictionaries, because
        /// FindResourceSafe throws when one is missing; the labels are set between Unregister and
        /// Register.
        /// </summary>
        public static void SetMessageBoxLang(this Application app)
        {
            MessageBoxManager.Unregister();
            MessageBoxManager.OK = (string)app.FindResourceSafe("MessageBoxManager_OK");
            MessageBoxManager.Cancel = (string)app.FindResourceSafe("MessageBoxManager_Cancel");
            MessageBoxManager.Abort = (string)app.FindResourceSafe("MessageBoxManager_Abort");
            MessageBoxManager.Retry = (string)app.FindResourceSafe("MessageBoxManager_Retry");
            MessageBoxManager.Ignore = (string)app.FindResourceSafe("MessageBoxManager_Ignore");
            MessageBoxManager.Yes = (string)app.FindResourceSafe("MessageBoxManager_Yes");
            MessageBoxManager.No = (string)app.FindResourceSafe("MessageBoxManager_No");
            MessageBoxManager.Register();
        }
    }

}
