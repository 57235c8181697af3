// Stand-in for the maker's component container (PELMEDEX.Components), which can't be had: a small
// working replacement with the members the program calls.
using System;
using System.Collections.Generic;

namespace PELMEDEX.Components
{
    /// <summary>Where the program finds the container that its registrations go into.</summary>
    public static class ComponentContainerLocator
    {
        private static readonly ComponentContainer _Root = new ComponentContainer();

        public static ComponentContainer RootComponentContainer
        {
            get { return _Root; }
        }
    }

    /// <summary>What a factory is handed to resolve the components it needs.</summary>
    public interface IComponentResolver
    {
        T Resolve<T>();
        LazyComponent<T> ResolveLazy<T>();
    }

    /// <summary>
    /// Maps each service type to its registration; a later registration of a service replaces an
    /// earlier one.
    /// </summary>
    public class ComponentContainer : IComponentResolver
    {
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private readonly object _lock = new object();

        public void AddRegistrations(ComponentRegistrationsProvider provider)
        {
            provider.AddTo(this);
        }

        internal void Add(Type service, Registration registration)
        {
            lock (_lock)
                _registrations[service] = registration;
        }

        public T Resolve<T>()
        {
            Registration registration;
            lock (_lock)
            {
                if (!_registrations.TryGetValue(typeof(T), out registration))
                    throw new InvalidOperationException("No component is registered for " + typeof(T).FullName + ".");
            }
            return (T)registration.Get(this);
        }

        public LazyComponent<T> ResolveLazy<T>()
        {
            return new LazyComponent<T>(Resolve<T>);
        }
    }

    internal sealed class Registration
    {
        private readonly Func<IComponentResolver, object> _factory;
        private readonly object _lock = new object();
        private object _instance;

        public Registration(Func<IComponentResolver, object> factory)
        {
            _factory = factory;
        }

        public bool Shared { get; set; }

        public object Get(IComponentResolver resolver)
        {
            if (!Shared)
                return _factory(resolver);
            lock (_lock)
                return _instance ?? (_instance = _factory(resolver));
        }
    }

    /// <summary>
    /// A registration under construction: the services it answers for, and whether it builds a new
    /// object on each resolve (the default) or one object for all.
    /// </summary>
    public sealed class ComponentRegistration<T>
    {
        private readonly ComponentContainer _container;
        private readonly Registration _registration;

        internal ComponentRegistration(ComponentContainer container, Func<IComponentResolver, T> factory)
        {
            _container = container;
            _registration = new Registration(r => factory(r));
        }

        public ComponentRegistration<T> As<TService>()
        {
            if (!typeof(TService).IsAssignableFrom(typeof(T)))
                throw new InvalidOperationException(typeof(T).FullName + " is not a " + typeof(TService).FullName + ".");
            _container.Add(typeof(TService), _registration);
            return this;
        }

        public ComponentRegistration<T> AsSelf()
        {
            _container.Add(typeof(T), _registration);
            return this;
        }

        public ComponentRegistration<T> InstancePerResolve()
        {
            _registration.Shared = false;
            return this;
        }

        public ComponentRegistration<T> SharedInstance()
        {
            _registration.Shared = true;
            return this;
        }
    }

    /// <summary>Groups registrations; the container runs AddRegistrations when it is handed one.</summary>
    public abstract class ComponentRegistrationsProvider
    {
        private ComponentContainer _container;

        protected abstract void AddRegistrations();

        protected ComponentRegistration<T> Register<T>(Func<IComponentResolver, T> factory)
        {
            if (_container == null)
                throw new InvalidOperationException("Registrations can only be added while the container runs AddRegistrations.");
            return new ComponentRegistration<T>(_container, factory);
        }

        internal void AddTo(ComponentContainer container)
        {
            _container = container;
            try
            {
                AddRegistrations();
            }
            finally
            {
                _container = null;
            }
        }
    }

    /// <summary>Resolves its component on the first read of Value and keeps it.</summary>
    public sealed class LazyComponent<T>
    {
        private readonly Lazy<T> _value;

        public LazyComponent(Func<T> resolve)
        {
            _value = new Lazy<T>(resolve);
        }

        public T Value
        {
            get { return _value.Value; }
        }
    }
}
