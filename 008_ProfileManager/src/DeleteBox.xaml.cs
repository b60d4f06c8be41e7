using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// Confirms a delete; where the preset is used, offers the presets that can replace it.
    /// </summary>
    public partial class DeleteBox : Window
    {
        public DeleteBox(ImageSource icon)
        {
            InitializeComponent();
            Icon = icon;
            PresetList = new ObservableCollection<Preset>();
            DataContext = this;
        }

        public ObservableCollection<Preset> PresetList { get; private set; }

        public Preset SelectedPreset { get; set; }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
