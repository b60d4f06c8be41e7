using System;
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using Prism.Regions;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.ViewModels.Dialogs;

namespace Ixnetec.SignPro.Views.Windows
{
    public partial class PopupWindowHost
    {
        readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private object _result;
        private static PopupWindowHost _activeHost;

        /// <summary>
        /// A child region manager keeps the popup's PopupContentRegion apart from the main window's
        /// regions, so several hosts never clash on the region name.
        /// </summary>
        public PopupWindowHost(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            InitializeComponent();

            _regionManager = regionManager.CreateRegionManager();
            RegionManager.SetRegionManager(this, _regionManager);

            _eventAggregator = eventAggregator;
            // The first DialogResultAvailableEvent published while this host is subscribed and is the
            // innermost open popup closes it and stores the payload.
            _eventAggregator.GetEvent<DialogResultAvailableEvent>().Subscribe(HandleComplete);
        }

        void HandleComplete(object e)
        {
            if (_activeHost != this)
                return;
            _result = e;
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Returns the result used to set the DialogResult
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        public TResult GetResult<TResult>() where TResult : class
        {
            return _result as TResult;
        }

        /// <summary>
        /// Returns the result value used to set the DialogResult
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        public TResult? GetValueResult<TResult>() where TResult : struct 
        {
            // Throws InvalidCastException if the stored result is a different value type; a null
            // result gives null.
            return (TResult?)_result;
        }

        /// <summary>
        /// Opens the Popupwindow
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="parameter"></param>
        /// <param name="openChromeless">Hides the caption buttons of the popup Window.</param>
        /// <returns></returns>
        public bool? OpenView(string viewName, object parameter, bool openChromeless = false)
        {
            // Opens a view in the popup region and blocks until the dialog closes.
            if (openChromeless)
                WindowStyle = WindowStyle.None;

            MessageDialogInfo messageInfo = parameter as MessageDialogInfo;
            if (messageInfo != null)
            {
                this.Title = messageInfo.Title;
            }
            var prismParametr = new NavigationParameters();
            if (parameter != null)
                prismParametr.Add(parameter.GetType().AssemblyQualifiedName, parameter);
            var previousHost = _activeHost;
            _activeHost = this;
            bool? res;
            try
            {
                _regionManager?.RequestNavigate(Regions.PopupContentRegion, viewName, prismParametr);
                FocusContentControl();//Moves keyboard focus on Navigated page

                res = ShowDialog();
            }
            finally
            {
                _activeHost = previousHost;
            }
            // Unsubscribing only after ShowDialog returns keeps this closed host from reacting to
            // later dialog results.
            _eventAggregator.GetEvent<DialogResultAvailableEvent>().Unsubscribe(HandleComplete);
            return res;
        }

        /// <summary>
        /// Assumes the window content is a Grid whose first child is a ContentControl holding a
        /// UIElement; any other layout throws here.
        /// </summary>
        private void FocusContentControl()
        {
            ((UIElement)((ContentControl)((Grid)Content).Children[0]).Content).Focusable = true; //For keyboard shortcut
        }
    }
}
