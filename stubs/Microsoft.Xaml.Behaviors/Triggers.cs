// Small stand-in for the Microsoft.Xaml.Behaviors.Wpf library, written for this project.
// EventTrigger (by event name on the element it is attached to) and InvokeCommandAction.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable, IAttachable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Actions), typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        protected DependencyObject AssociatedObject { get; private set; }

        void IAttachable.Attach(DependencyObject obj)
        {
            if (obj == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException("The trigger is already attached to another element.");
            AssociatedObject = obj;
            ((IAttachable)Actions).Attach(obj);
            OnAttached();
        }

        void IAttachable.Detach()
        {
            if (AssociatedObject == null) return;
            OnDetaching();
            ((IAttachable)Actions).Detach();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        /// <summary>Runs every action with the given parameter (an EventTrigger passes the event args).</summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions) action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>Runs its actions when the CLR event EventName (default "Loaded") of the element it is attached to fires.</summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", OnEventNameChanged));

        private static readonly MethodInfo HandlerMethod = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private EventInfo hookedEvent;
        private object hookedSource;
        private Delegate handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttached() => Hook();

        protected override void OnDetaching() => Unhook();

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            trigger.Unhook();
            trigger.Hook();
        }

        private void Hook()
        {
            var source = AssociatedObject;
            var name = EventName;
            if (source == null || string.IsNullOrEmpty(name)) return;
            // The event is looked up only on the attached element; the library's EventTrigger can
            // also take its source from SourceName or SourceObject, which this stub does not have.
            var ev = source.GetType().GetEvent(name, BindingFlags.Instance | BindingFlags.Public);
            if (ev == null)
                throw new ArgumentException($"{source.GetType().Name} has no public event '{name}'.");
            try
            {
                handler = Delegate.CreateDelegate(ev.EventHandlerType, this, HandlerMethod);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException($"The event '{name}' does not have an (object, EventArgs)-compatible signature.", ex);
            }
            ev.AddEventHandler(source, handler);
            hookedEvent = ev;
            hookedSource = source;
        }

        private void Unhook()
        {
            if (hookedEvent != null) hookedEvent.RemoveEventHandler(hookedSource, handler);
            hookedEvent = null;
            hookedSource = null;
            handler = null;
        }

        private void OnEvent(object sender, EventArgs e) => InvokeActions(e);
    }

    public abstract class TriggerAction : Freezable, IAttachable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        void IAttachable.Attach(DependencyObject obj)
        {
            if (obj == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException("The action is already attached to another element.");
            AssociatedObject = obj;
        }

        void IAttachable.Detach() => AssociatedObject = null;

        internal void CallInvoke(object parameter)
        {
            // This stub has no IsEnabled property, so any attached action runs; the library's
            // TriggerAction also skips Invoke while IsEnabled is false.
            if (AssociatedObject != null) Invoke(parameter);
        }

        /// <summary>parameter: what the trigger passes (an EventTrigger passes the event args).</summary>
        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// Executes Command if it can execute. The argument is CommandParameter when that is set (to
    /// anything, a binding included); otherwise the event args when PassEventArgsToCommand is true;
    /// otherwise null.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty PassEventArgsToCommandProperty = DependencyProperty.Register(
            nameof(PassEventArgsToCommand), typeof(bool), typeof(InvokeCommandAction), new PropertyMetadata(false));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool PassEventArgsToCommand
        {
            get => (bool)GetValue(PassEventArgsToCommandProperty);
            set => SetValue(PassEventArgsToCommandProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            var command = Command;
            if (command == null) return;
            object argument;
            // The library's InvokeCommandAction can also convert the event args through
            // EventArgsConverter or EventArgsParameterPath; this stub has neither, so
            // PassEventArgsToCommand hands the raw args to the command.
            if (ReadLocalValue(CommandParameterProperty) != DependencyProperty.UnsetValue) argument = CommandParameter;
            else argument = PassEventArgsToCommand ? parameter : null;
            if (command.CanExecute(argument)) command.Execute(argument);
        }
    }
}
