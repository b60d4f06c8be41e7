using System.Windows;
using Prism.Ioc;
using Prism.Unity;
using Ixnetec.SignPro.Views.Windows;

namespace Ixnetec.SignPro.Helpers
{
    /// <summary>
    /// Opens a view in a new modal popup window and hands back what the dialog published as its
    /// result. Callable from any thread: the popup is always shown on the UI thread.
    /// </summary>
    public static class DisplayPopupHelper
    {
        /// <summary>
        /// Returns the popup's DialogResult: true when the dialog published a result, otherwise
        /// false or null.
        /// </summary>
        /// <param name="shouldClose">Opens the popup without its caption buttons.</param>
        public static bool? Display(string viewName, object parameter = null, bool shouldClose = false)
        {
            return Show(viewName, parameter, shouldClose).Result;
        }

        public static T DisplayForResult<T>(string viewName, object parameter = null, bool shouldClose = false) where T : class
        {
            return Show(viewName, parameter, shouldClose).Host.GetResult<T>();
        }

        public static T? DisplayForValueResult<T>(string viewName, object parameter = null, bool shouldClose = false) where T : struct
        {
            return Show(viewName, parameter, shouldClose).Host.GetValueResult<T>();
        }

        private static (PopupWindowHost Host, bool? Result) Show(string viewName, object parameter, bool shouldClose)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => Show(viewName, parameter, shouldClose));
            }

            var host = ((PrismApplication)Application.Current).Container.Resolve<PopupWindowHost>();
            // Before the main window has been shown (e.g. while the administrator configuration is
            // applied at start) the popup has no owner.
            var owner = Application.Current.MainWindow;
            if (owner != null && owner != host && owner.IsLoaded)
            {
                host.Owner = owner;
            }

            return (host, host.OpenView(viewName, parameter, shouldClose));
        }
    }
}
