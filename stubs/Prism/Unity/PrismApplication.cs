// Stands in for Prism 7.1's Prism.Unity.PrismApplication: the WPF application that builds the Unity
// container, the framework's services and the shell.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Unity;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        /// <summary>
        /// Builds the container with the event aggregator and region manager as singletons, lets
        /// the application register its types, creates the shell with the main region manager on
        /// it, makes it the main window, then calls OnInitialized, which shows it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new UnityContainerExtension(new UnityContainer());
            Container = container;
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => Container.Resolve(type));

            container.RegisterInstance(typeof(IContainerProvider), container);
            container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            container.RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
            RegisterTypes(container);

            var shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                MainWindow = shell;
            }

            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
