// Stands in for Prism 7.1's Prism.Ioc: the container as Prism's application and the program see it.
using System;
using Prism.Regions;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);
    }

    public interface IContainerRegistry
    {
        void RegisterInstance(Type type, object instance);

        void RegisterSingleton(Type from, Type to);

        void Register(Type from, Type to);

        void Register(Type from, Type to, string name);
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }

    public static class ContainerRegistryExtensions
    {
        public static void RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance)
        {
            registry.RegisterInstance(typeof(TInterface), instance);
        }

        public static void RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static void Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            registry.Register(typeof(TFrom), typeof(TTo));
        }

        /// <summary>
        /// Makes the view a navigation target under the name, by default its type's name; a new
        /// one is made by the container for each navigation that reuses none.
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            name = name ?? typeof(TView).Name;
            registry.Register(typeof(object), typeof(TView), name);
            RegionManager.NavigationTargets[name] = typeof(TView);
        }
    }
}
