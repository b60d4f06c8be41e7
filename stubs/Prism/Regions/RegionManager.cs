// Stands in for Prism 7.1's Prism.Regions region manager: regions named in XAML on a
// ContentControl, registered with the nearest region manager up the tree, and navigation in them.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>
        /// A new, empty manager for a part of the tree of its own (a popup window).
        /// </summary>
        IRegionManager CreateRegionManager();

        void RequestNavigate(string regionName, string source);

        /// <summary>
        /// Shows the view registered for navigation under the target name in the region, at once.
        /// A region this manager doesn't know is left alone.
        /// </summary>
        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
    }

    public interface IRegionCollection
    {
        /// <summary>
        /// Throws KeyNotFoundException for a name that no region has.
        /// </summary>
        IRegion this[string regionName] { get; }
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager));

        /// <summary>
        /// The view types registered for navigation, by navigation name.
        /// </summary>
        internal static readonly Dictionary<string, Type> NavigationTargets = new Dictionary<string, Type>();

        // Elements given a region name and not yet registered with a manager.
        private static readonly List<WeakReference> PendingRegions = new List<WeakReference>();

        private readonly IContainerProvider _container;
        private readonly RegionCollection _regions = new RegionCollection();

        public RegionManager(IContainerProvider container)
        {
            _container = container;
        }

        public IRegionCollection Regions => _regions;

        public IRegionManager CreateRegionManager() => new RegionManager(_container);

        public void RequestNavigate(string regionName, string source)
        {
            RequestNavigate(regionName, source, new NavigationParameters());
        }

        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
        {
            if (_regions.ContainsRegionWithName(regionName))
                ((Region)_regions[regionName]).Navigate(target, navigationParameters, _container);
        }

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject element) => (IRegionManager)element.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject element, IRegionManager value) => element.SetValue(RegionManagerProperty, value);

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            PendingRegions.Add(new WeakReference(element));
        }

        /// <summary>
        /// Registers each pending region with the nearest manager up the tree from it; one with no
        /// manager above it yet stays pending. Run on every region lookup, so a region in a view
        /// just placed in the tree is found by the next navigation.
        /// </summary>
        internal static void UpdateRegions()
        {
            if (PendingRegions.Count == 0)
                return;

            foreach (var reference in PendingRegions.ToArray())
            {
                if (!(reference.Target is DependencyObject element))
                {
                    PendingRegions.Remove(reference);
                    continue;
                }

                if (FindRegionManager(element) is RegionManager manager)
                {
                    PendingRegions.Remove(reference);
                    manager._regions.Add(new Region(GetRegionName(element), element));
                }
            }
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            for (var current = element; current != null;
                 current = LogicalTreeHelper.GetParent(current) ?? (current is Visual visual ? VisualTreeHelper.GetParent(visual) : null))
            {
                var manager = GetRegionManager(current);
                if (manager != null)
                    return manager;
            }
            return null;
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

            public IRegion this[string regionName]
            {
                get
                {
                    UpdateRegions();
                    return _regions[regionName];
                }
            }

            public bool ContainsRegionWithName(string regionName)
            {
                UpdateRegions();
                return _regions.ContainsKey(regionName);
            }

            /// <summary>
            /// Throws when the manager already has a region of that name.
            /// </summary>
            public void Add(IRegion region) => _regions.Add(region.Name, region);
        }
    }
}
