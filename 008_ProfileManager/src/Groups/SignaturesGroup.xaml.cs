/*
 * Sets up the signatures settings group. InitComponents creates a SignaturesComponent as
 * RootComponent, builds its view, hooks it to global updates and to the base pre- and post-modify
 * handlers, and shows the manage button only when management is enabled. SetEventHandlers attaches
 * the caller's select, add and remove handlers.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFComponent.SignaturesComponentNamespace;
using WAFramework;
using WAFramework.Component;

namespace ProfileManager.Groups
{
    public partial class SignaturesGroup : NovaWork
    {
        public SignaturesGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;

            RootComponent = new SignaturesComponent();

            RootComponent.InitView();


            // Subscribes the new component to the shared WafGlobalInformation instance, so it is
            // notified whenever those values are updated.
            WafGlobalInformation.Instance.ValuesUpdated += RootComponent.GlobalInformationUpdated;
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;

            SignaturesSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;

            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            SignaturesSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }

    }
}
