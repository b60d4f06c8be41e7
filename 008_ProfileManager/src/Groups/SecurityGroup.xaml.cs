/*
 * Sets up the security settings group. InitComponents creates a SecurityComponent as
 * RootComponent, builds its view, routes its pre- and post-modify events to the base handlers, and
 * shows the manage button only when management is enabled. SetEventHandlers attaches the caller's
 * select, add and remove handlers to the selection atom and the group header.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFComponent.SecurityComponentNamespace;
using WAFramework;
using WAFramework.Component;

namespace ProfileManager.Groups
{
    public partial class SecurityGroup : NovaWork
    {
        public SecurityGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;

            RootComponent = new SecurityComponent();

            RootComponent.InitView();
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;

            SecuritySelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;

            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            SecuritySelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }


    }
}
