// Small stand-in for the Microsoft.Xaml.Behaviors.Wpf library, written for this project.
// Interaction.Behaviors / Interaction.Triggers attached collections, Behavior and Behavior<T>.
// Behaviors, triggers, actions and their collections are Freezables so that bindings on them
// find the DataContext (and ElementName scope) of the element they are attached to.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        // Registered under other names than "Behaviors"/"Triggers": XAML must go through the Get
        // methods (read-only collections), never set the property.
        private static readonly DependencyProperty BehaviorsStoreProperty = DependencyProperty.RegisterAttached(
            "BehaviorsStore", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null, OnCollectionChanged));

        private static readonly DependencyProperty TriggersStoreProperty = DependencyProperty.RegisterAttached(
            "TriggersStore", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null, OnCollectionChanged));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var c = (BehaviorCollection)obj.GetValue(BehaviorsStoreProperty);
            if (c == null)
            {
                c = new BehaviorCollection();
                obj.SetValue(BehaviorsStoreProperty, c);
            }
            return c;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var c = (TriggerCollection)obj.GetValue(TriggersStoreProperty);
            if (c == null)
            {
                c = new TriggerCollection();
                obj.SetValue(TriggersStoreProperty, c);
            }
            return c;
        }

        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change inside the collection (a Freezable) is reported with the same old and new value.
            if (ReferenceEquals(e.OldValue, e.NewValue)) return;
            (e.OldValue as IAttachable)?.Detach();
            (e.NewValue as IAttachable)?.Attach(d);
        }
    }

    internal interface IAttachable
    {
        void Attach(DependencyObject obj);
        void Detach();
    }

    /// <summary>A collection whose items are attached to the collection's element as they come and go.</summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachable where T : DependencyObject
    {
        private readonly List<T> attached = new List<T>();
        private DependencyObject owner;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) => Sync();
        }

        void IAttachable.Attach(DependencyObject obj)
        {
            if (owner == obj) return;
            if (owner != null) throw new InvalidOperationException("The collection is already attached to another element.");
            owner = obj;
            Sync();
        }

        void IAttachable.Detach()
        {
            foreach (var item in attached) ((IAttachable)item).Detach();
            attached.Clear();
            owner = null;
        }

        private void Sync()
        {
            if (owner == null) return;
            foreach (var gone in attached.Where(i => !Contains(i)).ToList())
            {
                ((IAttachable)gone).Detach();
                attached.Remove(gone);
            }
            // If the same instance appears twice, this stub attaches it once and raises no error,
            // whereas the library's collection throws an InvalidOperationException when one
            // instance is added more than once.
            foreach (var added in this.Where(i => !attached.Contains(i)).ToList())
            {
                attached.Add(added);
                ((IAttachable)added).Attach(owner);
            }
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior> { }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase> { }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction> { }

    public abstract class Behavior : Freezable, IAttachable
    {
        private readonly Type associatedType;

        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException($"{GetType().Name} is already attached to another element.");
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {associatedType.Name}.");
            AssociatedObject = dependencyObject;
            if (dependencyObject != null) OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null) return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
