// Stands in for Prism 7.1's Prism.Mvvm.ViewModelLocator and ViewModelLocationProvider, and maps
// the XAML namespace http://prismlibrary.com/.
using System;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Mvvm
{
    /// <summary>
    /// Attached property that gives a view its view model as DataContext, at the moment it is set
    /// (inside InitializeComponent when set in XAML).
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator),
                new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && d is FrameworkElement view)
            {
                var viewModel = ViewModelLocationProvider.CreateViewModelFor(view.GetType());
                if (viewModel != null)
                    view.DataContext = viewModel;
            }
        }
    }

    /// <summary>
    /// Finds a view's view model by name and creates it through the factory the application sets.
    /// </summary>
    public static class ViewModelLocationProvider
    {
        private static Func<Type, object> _factory = Activator.CreateInstance;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// X.Views.NameView → X.ViewModels.NameViewModel, X.Views.Name → X.ViewModels.NameViewModel,
        /// in the view's assembly; null when there is no such type.
        /// </summary>
        internal static object CreateViewModelFor(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            var viewModelType = viewType.Assembly.GetType(name);
            return viewModelType == null ? null : _factory(viewModelType);
        }
    }
}
