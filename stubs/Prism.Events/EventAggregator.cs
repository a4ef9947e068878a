// Small stand-in for the Prism.Events library, written for this project.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
	public enum ThreadOption
	{
		/// <summary>The subscriber runs on the thread that publishes.</summary>
		PublisherThread,
		/// <summary>The subscriber runs through the SynchronizationContext captured when the aggregator was made (on the publisher thread when there was none).</summary>
		UIThread,
		/// <summary>The subscriber runs on the thread pool.</summary>
		BackgroundThread
	}

	public interface IEventAggregator
	{
		TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
	}

	/// <summary>
	/// Hands out one event instance per event type; each gets the SynchronizationContext that was
	/// current when the aggregator was created, for UIThread subscribers.
	/// </summary>
	public class EventAggregator : IEventAggregator
	{
		private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
		private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

		public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
		{
			lock (events)
			{
				if (!events.TryGetValue(typeof(TEvent), out var e))
				{
					e = new TEvent { SynchronizationContext = synchronizationContext };
					events.Add(typeof(TEvent), e);
				}
				return (TEvent)e;
			}
		}
	}

	/// <summary>
	/// Base of all events: keeps the subscriptions and removes them by token.
	/// </summary>
	public abstract class EventBase
	{
		private readonly List<ISubscription> subscriptions = new List<ISubscription>();

		public SynchronizationContext SynchronizationContext { get; set; }

		protected SubscriptionToken AddSubscription(ISubscription subscription)
		{
			lock (subscriptions)
			{
				subscriptions.Add(subscription);
			}
			return subscription.Token;
		}

		/// <summary>
		/// Runs every live subscription with the payload and drops those whose subscriber has
		/// been collected.
		/// </summary>
		protected void PublishCore(object payload)
		{
			var actions = new List<Action>();
			lock (subscriptions)
			{
				for (int i = subscriptions.Count - 1; i >= 0; i--)
				{
					var action = subscriptions[i].GetExecution(payload, out bool alive);
					if (!alive)
						subscriptions.RemoveAt(i);
					else if (action != null)
						actions.Add(action);
				}
			}
			for (int i = actions.Count - 1; i >= 0; i--)
				actions[i]();
		}

		protected void RemoveSubscriptions(Predicate<ISubscription> match)
		{
			lock (subscriptions)
			{
				subscriptions.RemoveAll(match);
			}
		}

		public virtual void Unsubscribe(SubscriptionToken token)
		{
			RemoveSubscriptions(s => s.Token == token);
		}

		protected bool HasSubscription(Predicate<ISubscription> match)
		{
			lock (subscriptions)
			{
				return subscriptions.Exists(match);
			}
		}

		public virtual bool Contains(SubscriptionToken token)
		{
			return HasSubscription(s => s.Token == token);
		}

		protected interface ISubscription
		{
			SubscriptionToken Token { get; }

			/// <summary>
			/// What to run for this payload (null when the filter rejects it); alive is false once
			/// the subscriber is gone.
			/// </summary>
			Action GetExecution(object payload, out bool alive);
		}
	}

	/// <summary>
	/// Identifies one subscription; disposing it unsubscribes.
	/// </summary>
	public sealed class SubscriptionToken : IDisposable
	{
		private Action<SubscriptionToken> unsubscribe;

		public SubscriptionToken(Action<SubscriptionToken> unsubscribe)
		{
			this.unsubscribe = unsubscribe;
		}

		public void Dispose()
		{
			Interlocked.Exchange(ref unsubscribe, null)?.Invoke(this);
		}
	}
}
