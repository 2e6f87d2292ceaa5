// Stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Mef; not served by any registry here): a small working
// replacement for the MEF bootstrapper and the event aggregator that the client uses.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public abstract class EventBase
    {
    }

    /// <summary>
    /// Each subscriber is called on Publish, in the order of subscription.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
            {
                subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }

            foreach (Action<TPayload> subscriber in current)
            {
                subscriber(payload);
            }
        }
    }

    /// <summary>
    /// Hands out one instance of each event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase found))
                {
                    found = new TEventType();
                    events.Add(typeof(TEventType), found);
                }

                return (TEventType)found;
            }
        }
    }
}

namespace Prism.Mef
{
    /// <summary>
    /// Run builds the catalog and the container, exports the event aggregator, points the service
    /// locator at the container, then creates and initializes the shell and the modules.
    /// </summary>
    public abstract class MefBootstrapper
    {
        protected AggregateCatalog AggregateCatalog { get; private set; }

        protected CompositionContainer Container { get; private set; }

        protected DependencyObject Shell { get; private set; }

        public void Run()
        {
            AggregateCatalog = new AggregateCatalog();
            ConfigureAggregateCatalog();
            Container = CreateContainer();
            Container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            var locator = new MefServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }

            InitializeModules();
        }

        protected virtual void ConfigureAggregateCatalog()
        {
        }

        protected virtual CompositionContainer CreateContainer() => new CompositionContainer(AggregateCatalog);

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
        }
    }

    internal class MefServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly CompositionContainer container;

        public MefServiceLocatorAdapter(CompositionContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key) =>
            container.GetExports(serviceType, null, key).Single().Value;

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) =>
            container.GetExports(serviceType, null, null).Select(export => export.Value);
    }
}
