// Stands in for Prism 7.1's Prism.Regions region on a ContentControl: one view shown at a time,
// the views navigated to before kept.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }

        /// <summary>
        /// Every view navigated to in the region and not removed, the hidden ones included.
        /// </summary>
        IEnumerable<object> Views { get; }

        /// <summary>
        /// Takes the view out of the region, and off screen if it is shown; throws for a view the
        /// region doesn't hold.
        /// </summary>
        void Remove(object view);
    }

    internal sealed class Region : IRegion
    {
        private readonly List<object> _views = new List<object>();
        // The ContentControl that shows the active view.
        private readonly DependencyObject _host;
        private object _activeView;

        public Region(string name, DependencyObject host)
        {
            Name = name;
            _host = (ContentControl)host;
        }

        public string Name { get; }

        public IEnumerable<object> Views => _views.AsReadOnly();

        public void Remove(object view)
        {
            if (!_views.Remove(view))
                throw new ArgumentException("The region does not hold this view.", nameof(view));

            if (view == _activeView)
            {
                _activeView = null;
                Show(null);
            }
        }

        /// <summary>
        /// Tells the shown view it is left, shows a view of the target's type that agrees to be
        /// reused or else a new one from the container, then tells it it is navigated to. The
        /// callers ask for no result: a navigation that fails is traced and dropped.
        /// </summary>
        internal void Navigate(string target, NavigationParameters parameters, IContainerProvider container)
        {
            var context = new NavigationContext(parameters);
            try
            {
                if (!RegionManager.NavigationTargets.TryGetValue(target, out var viewType))
                    throw new InvalidOperationException($"No view is registered for navigation as '{target}'.");

                if (_activeView != null)
                    NotifyNavigationAware(_activeView, aware => aware.OnNavigatedFrom(context));

                var view = _views.FirstOrDefault(candidate => candidate.GetType() == viewType && IsNavigationTarget(candidate, context));
                if (view == null)
                {
                    view = container.Resolve(typeof(object), target);
                    _views.Add(view);
                }

                _activeView = view;
                Show(view);
                NotifyNavigationAware(view, aware => aware.OnNavigatedTo(context));
            }
            catch (Exception e)
            {
                Trace.TraceError($"Navigation of region '{Name}' to '{target}' failed: {e}");
            }
        }

        private void Show(object view) => ((ContentControl)_host).Content = view;

        /// <summary>
        /// Asks the view, then its DataContext; one that is not navigation-aware is reused.
        /// </summary>
        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            if (view is INavigationAware aware && !aware.IsNavigationTarget(context))
                return false;
            return !(view is FrameworkElement element && element.DataContext is INavigationAware dataContext)
                   || dataContext.IsNavigationTarget(context);
        }

        private static void NotifyNavigationAware(object view, Action<INavigationAware> action)
        {
            if (view is INavigationAware aware)
                action(aware);
            if (view is FrameworkElement element && element.DataContext is INavigationAware dataContext && dataContext != view)
                action(dataContext);
        }
    }
}
