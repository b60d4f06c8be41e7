/*
 * Declares an empty view model deriving from ViewModelProxy over SettingsPageViewModel, so it adds
 * no members of its own and all its behaviour comes from that base.
 */
using System.Windows;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.ViewModels.Pages;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
    public class SettingsPageTitleBarButtonsViewModel : ViewModelProxy<SettingsPageViewModel>
    {
    }
}
