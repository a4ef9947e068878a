// Small stand-in for the Prism.Events library, written for this project.
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
	/// <summary>
	/// An event with a payload of type T. Without keepSubscriberReferenceAlive the action and the
	/// filter are held weakly, so subscribing does not keep the subscriber alive.
	/// </summary>
	public class PubSubEvent<T> : EventBase
	{
		public SubscriptionToken Subscribe(Action<T> action)
		{
			return Subscribe(action, ThreadOption.PublisherThread, false, null);
		}

		public SubscriptionToken Subscribe(Action<T> action, bool keepSubscriberReferenceAlive)
		{
			return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);
		}

		public SubscriptionToken Subscribe(Action<T> action, ThreadOption threadOption)
		{
			return Subscribe(action, threadOption, false, null);
		}

		public SubscriptionToken Subscribe(Action<T> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
		{
			return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
		}

		public virtual SubscriptionToken Subscribe(Action<T> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<T> filter)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));
			var subscription = new Subscription(new DelegateReference<Action<T>>(action, keepSubscriberReferenceAlive),
				filter == null ? null : new DelegateReference<Predicate<T>>(filter, keepSubscriberReferenceAlive),
				threadOption, SynchronizationContext, new SubscriptionToken(Unsubscribe));
			return AddSubscription(subscription);
		}

		public virtual void Publish(T payload)
		{
			PublishCore(payload);
		}

		public virtual void Unsubscribe(Action<T> subscriber)
		{
			RemoveSubscriptions(s => ((Subscription)s).Action.Refers(subscriber));
		}

		public virtual bool Contains(Action<T> subscriber)
		{
			return HasSubscription(s => ((Subscription)s).Action.Refers(subscriber));
		}

		private sealed class Subscription : ISubscription
		{
			internal readonly DelegateReference<Action<T>> Action;
			private readonly DelegateReference<Predicate<T>> filter;
			private readonly ThreadOption threadOption;
			private readonly SynchronizationContext context;

			public Subscription(DelegateReference<Action<T>> action, DelegateReference<Predicate<T>> filter, ThreadOption threadOption, SynchronizationContext context, SubscriptionToken token)
			{
				this.Action = action;
				this.filter = filter;
				this.threadOption = threadOption;
				this.context = context;
				this.Token = token;
			}

			public SubscriptionToken Token { get; }

			public Action GetExecution(object payload, out bool alive)
			{
				var action = Action.Get();
				Predicate<T> predicate = null;
				alive = action != null && (filter == null || (predicate = filter.Get()) != null);
				if (!alive)
					return null;
				var value = (T)payload;
				return () => Run(action, predicate, value);
			}

			private void Run(Action<T> action, Predicate<T> predicate, T value)
			{
				switch (threadOption)
				{
					case ThreadOption.BackgroundThread:
						Task.Run(() => { if (predicate == null || predicate(value)) action(value); });
						break;
					// Prism instead throws InvalidOperationException at Subscribe when a UIThread
					// subscription finds no SynchronizationContext, rather than running the
					// subscriber on the publishing thread as this stub does.
					case ThreadOption.UIThread when context != null:
						context.Post(_ => { if (predicate == null || predicate(value)) action(value); }, null);
						break;
					default:
						if (predicate == null || predicate(value))
							action(value);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Holds a delegate strongly, or weakly as its target plus its method. Static methods and
	/// multicast delegates are always held strongly.
	/// </summary>
	internal sealed class DelegateReference<TDelegate> where TDelegate : Delegate
	{
		private readonly TDelegate strong;
		private readonly WeakReference target;
		private readonly MethodInfo method;

		public DelegateReference(TDelegate value, bool keepAlive)
		{
			if (keepAlive || value.Target == null || value.GetInvocationList().Length > 1)
			{
				strong = value;
			}
			else
			{
				target = new WeakReference(value.Target);
				method = value.Method;
			}
		}

		/// <summary>The delegate, or null once its target has been collected.</summary>
		public TDelegate Get()
		{
			if (strong != null)
				return strong;
			var t = target.Target;
			return t == null ? null : (TDelegate)method.CreateDelegate(typeof(TDelegate), t);
		}

		public bool Refers(TDelegate value)
		{
			if (value == null)
				return false;
			if (strong != null)
				return strong.Equals(value);
			var t = target.Target;
			return t != null && ReferenceEquals(t, value.Target) && method.Equals(value.Method);
		}
	}
}
