using Prism.Mvvm;
using Prism.Regions;
using System.Runtime.CompilerServices;

namespace Ixnetec.SignPro.ViewModels
{
    /// <summary>
    /// This class wraps a generic instance of a given type.
    /// Typically used for wrapping the value of a NavigationContext
    /// instance passed from a ViewModel to a view
    /// by the regular ViewModel first approach.
    /// </summary>
    /// <typeparam name="T">
    /// The type to be wrapped.
    /// </typeparam>
    public class ViewModelProxy<T> : BindableBase, INavigationAware
    {
        private object _context;
        
        public object Context
        {
            get => _context;
            set => SetProperty(ref _context, value);
        }

        /// <summary>
        /// The navigation parameter must be keyed by T's assembly-qualified name; a missing key
        /// leaves Context null.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Context = navigationContext.Parameters[typeof(T).AssemblyQualifiedName];
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so an existing instance is reused for every navigation instead of
            // creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Cleared on leaving so the old parameter does not stay bound.
            Context = null;
        }
    }
}
