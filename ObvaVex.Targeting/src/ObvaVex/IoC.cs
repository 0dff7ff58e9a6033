using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ObvaVex
{
    /// <summary>Container of the services and view models of the application: one instance of each registered or looked-up service,
    /// a new one at each request of a class not registered (the view models and pages).</summary>
    public sealed class IoC
    {
        #region Fields
        private readonly Dictionary<Type, Type> registrations = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly List<Assembly> customAssemblies = new List<Assembly>();
        private readonly object sync = new object();
        #endregion

        #region Properties
        /// <summary>Gets the container of the application.</summary>
        public static IoC Instance { get; } = new IoC();
        #endregion

        #region Methods
        /// <summary>Adds an assembly where the implementations of the services not registered are looked for.</summary>
        /// <param name="assembly">Assembly to add.</param>
        public void AddCustomAssembly(Assembly assembly)
        {
            lock (sync)
            {
                if (!customAssemblies.Contains(assembly))
                    customAssemblies.Add(assembly);
            }
        }

        /// <summary>Registers a type that is resolved as itself.</summary>
        /// <typeparam name="T">Type to register.</typeparam>
        /// <param name="doForceRegistration">True to replace an existing registration.</param>
        public void Register<T>(bool doForceRegistration = false) where T : class
        {
            Register<T, T>(doForceRegistration);
        }

        /// <summary>Registers the implementation of a service.</summary>
        /// <typeparam name="TService">Type that is asked for.</typeparam>
        /// <typeparam name="TImplementation">Type that is created.</typeparam>
        /// <param name="doForceRegistration">True to replace an existing registration.</param>
        public void Register<TService, TImplementation>(bool doForceRegistration = false) where TImplementation : class, TService
        {
            lock (sync)
            {
                if (!doForceRegistration && registrations.ContainsKey(typeof(TService)))
                    return;

                registrations[typeof(TService)] = typeof(TImplementation);
                if (typeof(TService) != typeof(TImplementation))
                    registrations[typeof(TImplementation)] = typeof(TImplementation);
                instances.Remove(typeof(TService));
                instances.Remove(typeof(TImplementation));
            }
        }

        /// <summary>Gets the instance of a service, creating it the first time (a class not registered: at each request).</summary>
        /// <typeparam name="T">Type that is asked for.</typeparam>
        /// <returns>The instance, or null when no implementation is known.</returns>
        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        /// <summary>Gets the instance of a type known at run time, as the type asked for.</summary>
        /// <typeparam name="T">Type the instance is given as.</typeparam>
        /// <param name="type">Type of the instance.</param>
        /// <returns>The instance, or null when no implementation is known.</returns>
        public T Resolve<T>(Type type)
        {
            return (T)Resolve(type);
        }

        private object Resolve(Type type)
        {
            lock (sync)
            {
                if (instances.TryGetValue(type, out object instance))
                    return instance;

                Type implementation = FindImplementation(type);
                if (implementation == null)
                    return null;

                if (!instances.TryGetValue(implementation, out instance))
                {
                    var constructor = implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
                    instance = constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
                    if (implementation == type && !registrations.ContainsKey(type))
                        return instance;
                    instances[implementation] = instance;
                }

                instances[type] = instance;
                return instance;
            }
        }

        private Type FindImplementation(Type type)
        {
            if (registrations.TryGetValue(type, out Type implementation))
                return implementation;

            if (!type.IsAbstract && !type.IsInterface)
                return type;

            return customAssemblies.SelectMany(a => a.GetTypes())
                                   .FirstOrDefault(t => !t.IsAbstract && !t.IsInterface && type.IsAssignableFrom(t));
        }
        #endregion
    }
}
