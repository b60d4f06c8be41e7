// Stands in for Prism 7.1's region navigation types: INavigationAware, NavigationContext and
// NavigationParameters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Regions
{
    /// <summary>
    /// A view, or a view's DataContext, told of navigation to and from it.
    /// </summary>
    public interface INavigationAware
    {
        /// <summary>
        /// Called on every navigation that shows the view, a reused one included.
        /// </summary>
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>
        /// Asked of a view already in the region: true to show it again instead of a new one.
        /// </summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        /// <summary>
        /// Called on the view that was shown before the navigation.
        /// </summary>
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters ?? new NavigationParameters();
        }

        public NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// Values passed with a navigation, by key, in the order they were added.
    /// </summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        /// <summary>
        /// The value of the key, or null when there is none.
        /// </summary>
        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                    if (entry.Key == key)
                        return entry.Value;
                return null;
            }
        }

        public bool ContainsKey(string key) => _entries.Exists(entry => entry.Key == key);

        /// <summary>
        /// True when the key is there; its value is given as T, converted when it is of another
        /// type.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key != key)
                    continue;
                if (entry.Value == null)
                    value = default(T);
                else if (entry.Value is T typed)
                    value = typed;
                else
                    value = (T)Convert.ChangeType(entry.Value, typeof(T));
                return true;
            }

            value = default(T);
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
