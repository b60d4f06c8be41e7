/*
 * Sends a screen view to Client.TrackScreenView each time a settings tab is selected, named after
 * the type of that tab's content.
 */
using System.Windows.Controls;
using Ixnetec.SignPro.Services.AutoMeasurement;

namespace Ixnetec.SignPro.Views.Pages
{
    public partial class SettingsPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        private void OnSettingsTabChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            TabItem selectedTabItem = tabControl.SelectedItem as TabItem;
            if (selectedTabItem != null)
            {
                // The content's class name plus "View" is sent; for example, a GeneralSettings tab
                // reports "GeneralSettingsView".
                string viewName = selectedTabItem.Content.GetType().Name;
                Client.TrackScreenView(viewName + "View");
            }
        }
    }
}
