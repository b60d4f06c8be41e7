using System.Windows;

namespace ProfileManager.Pages
{
    /// <summary>
    /// The plain page of a component (set by ComponentType): name, description and the admin settings
    /// of its preset.
    /// </summary>
    public partial class ComponentPage : NovaWork
    {
        public ComponentPage()
        {
            InitializeComponent();
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
