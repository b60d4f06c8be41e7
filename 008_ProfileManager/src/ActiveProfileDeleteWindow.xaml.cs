using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SC = ServiceClient.WAFService;

namespace ProfileManager
{
    /// <summary>
    /// Before a printers' active profile is deleted: the printers get the public profile chosen here
    /// as their active profile (true when one was chosen).
    /// </summary>
    public partial class ActiveProfileDeleteWindow : Window
    {
        private readonly Collection<string> printers;

        public ActiveProfileDeleteWindow(Collection<string> printers, string deletedProfileId, ObservableCollection<SC.Preset> publicProfiles, ImageSource icon)
        {
            InitializeComponent();
            this.printers = printers;
            Icon = icon;
            PrintersListBox.ItemsSource = printers;
            ProfilesComboBox.ItemsSource = publicProfiles;
        }

        private void ProfilesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OkButton.IsEnabled = ProfilesComboBox.SelectedItem != null;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            NovaUtil.UpdatePrintersActiveProfile(printers, (ProfilesComboBox.SelectedItem as SC.Preset).Id.ToString());
            DialogResult = true;
        }
    }
}
