// Stand-in for Prism's UnityBootstrapper (Prism.Unity), built on the Unity container and CommonServiceLocator.
using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using Unity;

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; protected set; }

        public void Run()
        {
            Container = new UnityContainer();
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            var locator = new UnityServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
            if (CreateShell() != null)
            {
                InitializeShell();
            }
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        private class UnityServiceLocatorAdapter : ServiceLocatorImplBase
        {
            private readonly IUnityContainer container;

            public UnityServiceLocatorAdapter(IUnityContainer container) { this.container = container; }

            protected override object DoGetInstance(Type serviceType, string key) { return container.Resolve(serviceType, key); }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) { return container.ResolveAll(serviceType); }
        }
    }
}
