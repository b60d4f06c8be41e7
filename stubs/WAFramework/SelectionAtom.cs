// Stand-in for WAFramework's preset selection atom (WAFramework can't be had): a list of the
// component's presets with Manage and New buttons.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace WAFramework.Component
{
    public class SelectionAtom : UserControl
    {
        private readonly ComboBox comboBox = new ComboBox { MinWidth = 200 };
        private readonly Button manageButton = new Button { Content = "Manage" };

        public event RoutedEventHandler ManageButtonClick;
        public event RoutedEventHandler ComboBoxOpened;
        public event RoutedEventHandler NewButtonClick;
        public event RoutedEventHandler PresetSelectionChanged;

        public SelectionAtom()
        {
            Button newButton = new Button { Content = "New" };
            manageButton.Click += (s, e) => ManageButtonClick?.Invoke(this, e);
            newButton.Click += (s, e) => NewButtonClick?.Invoke(this, e);
            comboBox.DropDownOpened += (s, e) => ComboBoxOpened?.Invoke(this, new RoutedEventArgs());
            comboBox.SelectionChanged += (s, e) => { if (comboBox.IsKeyboardFocusWithin || comboBox.IsDropDownOpen) PresetSelectionChanged?.Invoke(this, e); };
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(comboBox);
            panel.Children.Add(manageButton);
            panel.Children.Add(newButton);
            Content = panel;
        }

        public IEnumerable ItemsSource
        {
            get { return comboBox.ItemsSource; }
            set { comboBox.ItemsSource = value; }
        }

        public Preset SelectedPreset
        {
            get { return comboBox.SelectedItem as Preset; }
        }

        public Visibility ManageButtonVisibility
        {
            get { return manageButton.Visibility; }
            set { manageButton.Visibility = value; }
        }
    }
}
