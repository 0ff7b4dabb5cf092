// Stand-in for REMUI's DI container: singletons registered by type, created on first resolve.
using System;
using System.Collections.Generic;

namespace REMUI.Common.DI
{
    public class Container
    {
        private static readonly Container _instance = new Container();

        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static Container Instance => _instance;

        /// <summary>
        /// Registers the factory, replacing any earlier registration and its instance.
        /// </summary>
        public void RegisterSingleton<T>(Func<T> factory) where T : class
        {
            lock (_lock)
            {
                _factories[typeof(T)] = () => factory();
                _instances.Remove(typeof(T));
            }
        }

        /// <summary>
        /// Registers the factory only when the type has no registration yet; true when it did.
        /// </summary>
        public bool TryRegisterSingleton<T>(Func<T> factory) where T : class
        {
            lock (_lock)
            {
                if (_factories.ContainsKey(typeof(T)))
                {
                    return false;
                }

                _factories[typeof(T)] = () => factory();
                return true;
            }
        }

        public T Resolve<T>() where T : class
        {
            var result = TryResolve<T>();
            if (result == null)
            {
                throw new InvalidOperationException($"No registration for {typeof(T).FullName}.");
            }

            return result;
        }

        public T TryResolve<T>() where T : class
        {
            Func<object> factory;
            lock (_lock)
            {
                if (_instances.TryGetValue(typeof(T), out var instance))
                {
                    return (T)instance;
                }

                if (!_factories.TryGetValue(typeof(T), out factory))
                {
                    return null;
                }
            }

            var created = factory();
            lock (_lock)
            {
                if (_instances.TryGetValue(typeof(T), out var instance))
                {
                    return (T)instance;
                }

                _instances[typeof(T)] = created;
            }

            return (T)created;
        }
    }
}
