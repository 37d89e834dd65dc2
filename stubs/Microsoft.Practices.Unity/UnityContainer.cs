// Stands in for the old Microsoft.Practices.Unity (Unity 2/3) API the app names, handing on to Unity 5.11.10.
using System;
using System.Linq;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Only these members of Unity's much larger IUnityContainer are offered; there are no named
    /// registrations and no lifetime manager but the container-controlled one.
    /// </summary>
    public interface IUnityContainer
    {
        T Resolve<T>(params ResolverOverride[] overrides);
        object Resolve(Type t, params ResolverOverride[] overrides);
        IUnityContainer RegisterInstance<T>(T instance);
        IUnityContainer RegisterInstance<T>(T instance, ContainerControlledLifetimeManager lifetimeManager);
        IUnityContainer RegisterInstance(Type t, object instance, ContainerControlledLifetimeManager lifetimeManager);
        IUnityContainer RegisterType<T>(ContainerControlledLifetimeManager lifetimeManager);
        IUnityContainer RegisterType<TFrom, TTo>(ContainerControlledLifetimeManager lifetimeManager) where TTo : TFrom;
    }

    // The app-wide container: an adapter over a Unity 5 container that registers itself so constructors can take it.
    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer _inner = new global::Unity.UnityContainer();

        public UnityContainer()
        {
            global::Unity.UnityContainerExtensions.RegisterInstance<IUnityContainer>(_inner, this);
        }

        private static global::Unity.Resolution.ResolverOverride[] Map(ResolverOverride[] overrides)
            => (overrides ?? new ResolverOverride[0]).Select(o => o.ToUnity()).ToArray();

        public T Resolve<T>(params ResolverOverride[] overrides)
            => global::Unity.UnityContainerExtensions.Resolve<T>(_inner, Map(overrides));

        public object Resolve(Type t, params ResolverOverride[] overrides)
            => global::Unity.UnityContainerExtensions.Resolve(_inner, t, Map(overrides));

        public IUnityContainer RegisterInstance<T>(T instance)
            => RegisterInstance(typeof(T), instance, new ContainerControlledLifetimeManager());

        public IUnityContainer RegisterInstance<T>(T instance, ContainerControlledLifetimeManager lifetimeManager)
            => RegisterInstance(typeof(T), instance, lifetimeManager);

        public IUnityContainer RegisterInstance(Type t, object instance, ContainerControlledLifetimeManager lifetimeManager)
        {
            _inner.RegisterInstance(t, null, instance, lifetimeManager.Create());
            return this;
        }

        public IUnityContainer RegisterType<T>(ContainerControlledLifetimeManager lifetimeManager)
        {
            _inner.RegisterType(null, typeof(T), null, lifetimeManager.Create());
            return this;
        }

        public IUnityContainer RegisterType<TFrom, TTo>(ContainerControlledLifetimeManager lifetimeManager) where TTo : TFrom
        {
            _inner.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeManager.Create());
            return this;
        }
    }

    // One object is kept per container; Unity 5 needs a fresh manager for each registration.
    public class ContainerControlledLifetimeManager
    {
        /// <summary>
        /// Passing one manager object to several registrations works here, since each call makes
        /// its own Unity 5 manager, whereas Unity throws when a lifetime manager is reused.
        /// </summary>
        internal global::Unity.Lifetime.ContainerControlledLifetimeManager Create()
            => new global::Unity.Lifetime.ContainerControlledLifetimeManager();
    }

    public abstract class ResolverOverride
    {
        internal abstract global::Unity.Resolution.ResolverOverride ToUnity();
    }

    // Gives the value of the constructor parameter of that name.
    public class ParameterOverride : ResolverOverride
    {
        private readonly string _name;
        private readonly object _value;

        public ParameterOverride(string parameterName, object parameterValue)
        {
            _name = parameterName;
            _value = parameterValue;
        }

        internal override global::Unity.Resolution.ResolverOverride ToUnity()
            => new global::Unity.Resolution.ParameterOverride(_name, _value);
    }
}
