// Small stand-in for the MaterialDesignThemes library, written for this project.
// DialogHost: a ContentControl that can lay a dialog over its content. Show(content, identifier)
// opens the content in the host with that Identifier that is shown in a window, and returns a task
// that completes with the close parameter when the dialog closes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        // Every host created, held weakly. A host counts as "loaded" for Show while it is connected
        // to a PresentationSource: a window's own Loaded event fires before its children's, and
        // view models open dialogs from it.
        private static readonly List<WeakReference<DialogHost>> AllHosts = new List<WeakReference<DialogHost>>();

        /// <summary>Closes the dialog of the nearest open host above the command target; the
        /// parameter becomes the result of the task returned by Show.</summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null, OnDialogContentChanged));

        private TaskCompletionSource<object> pending;
        private object closeParameter;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
            CommandManager.RegisterClassCommandBinding(typeof(DialogHost), new CommandBinding(CloseDialogCommand,
                (s, e) => ((DialogHost)s).CloseCore(e.Parameter),
                (s, e) => e.CanExecute = ((DialogHost)s).IsOpen));
        }

        public DialogHost()
        {
            lock (AllHosts)
            {
                AllHosts.RemoveAll(w => !w.TryGetTarget(out _));
                AllHosts.Add(new WeakReference<DialogHost>(this));
            }
        }

        private static List<DialogHost> ShownHosts()
        {
            var result = new List<DialogHost>();
            lock (AllHosts)
            {
                foreach (var w in AllHosts)
                {
                    if (w.TryGetTarget(out var h) && h.Dispatcher.CheckAccess() && PresentationSource.FromVisual(h) != null)
                        result.Add(h);
                }
            }
            return result;
        }

        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>What is shown over the content while IsOpen is true.</summary>
        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Shows content in the host, shown in a window, whose Identifier equals dialogIdentifier (a null
        /// identifier needs exactly one such host). Call on the UI thread. The task completes with the close
        /// parameter when the dialog closes. Errors (no such host, several, already open) fault the
        /// task rather than throw.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier)
        {
            try
            {
                var hosts = ShownHosts().Where(h => dialogIdentifier == null || Equals(h.Identifier, dialogIdentifier)).ToList();
                if (hosts.Count == 0)
                    throw new InvalidOperationException($"No DialogHost shown in a window has the Identifier '{dialogIdentifier}'.");
                if (hosts.Count > 1)
                    throw new InvalidOperationException($"{hosts.Count} DialogHosts shown in windows match the Identifier '{dialogIdentifier}'.");
                return hosts[0].Open(content);
            }
            catch (Exception ex)
            {
                return Task.FromException<object>(ex);
            }
        }

        private Task<object> Open(object content)
        {
            if (IsOpen)
                throw new InvalidOperationException($"The DialogHost '{Identifier}' is already open.");
            pending = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var task = pending.Task;
            DialogContent = content;
            IsOpen = true;
            return task;
        }

        private void CloseCore(object parameter)
        {
            closeParameter = parameter;
            IsOpen = false;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if ((bool)e.NewValue) return;
            var done = host.pending;
            var result = host.closeParameter;
            host.pending = null;
            host.closeParameter = null;
            if (done != null) host.DialogContent = null;
            done?.TrySetResult(result);
        }

        // The dialog content is a logical child of the host, so CloseDialogCommand raised on it
        // routes to the host even before the overlay has been laid out.
        private static void OnDialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if (e.OldValue != null) host.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null && !(e.NewValue is DependencyObject dep && LogicalTreeHelper.GetParent(dep) != null))
                host.AddLogicalChild(e.NewValue);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var list = new List<object>();
                var baseChildren = base.LogicalChildren;
                while (baseChildren != null && baseChildren.MoveNext()) list.Add(baseChildren.Current);
                var dialog = DialogContent;
                if (dialog != null && (!(dialog is DependencyObject dep) || LogicalTreeHelper.GetParent(dep) == this)) list.Add(dialog);
                return list.GetEnumerator();
            }
        }
    }
}
