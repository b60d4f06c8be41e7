using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Ixnetec.SignPro.Properties;
using System.IO;

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ApiAboutView.xaml
    /// </summary>
    public partial class ApiAboutView : UserControl
    {
        public ApiAboutView()
        {
            InitializeComponent();
        }
    }
}

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateCertificateView.xaml
    /// </summary>
    public partial class CreateCertificateView : UserControl
    {
        public CreateCertificateView()
        {
            InitializeComponent();
            Validity.ItemsSource = Enum.GetValues(typeof(CertificateValidity));
            // Enum.GetValues returns the members sorted by underlying value, so the default is
            // whichever member sorts fifth. Adding, removing or renumbering CertificateValidity
            // members moves the default.
            Validity.SelectedIndex = 4;
        }

        /// <summary>
        /// A password box can't be bound, so each change is handed to the view model.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is CreateCertificateViewModel viewModel)
            {
                viewModel.Password = PasswordBox.SecurePassword;
                viewModel.ConfirmPassword = ConfirmPasswordBox.SecurePassword;
            }
        }
    }
}

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EulaAndTermsView.xaml
    /// </summary>
    public partial class EulaAndTermsView : UserControl
    {
        public EulaAndTermsView()
        {
            InitializeComponent();
        }

        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            // Encoding.Default is the machine's ANSI code page, so any non-ASCII character in the
            // resource string turns into bytes that depend on that code page.
            MemoryStream eulaStream = new MemoryStream(Encoding.Default.GetBytes(Properties.Resources.EulaRTF));

            // Loading into the selection puts the RTF content where the caret sits.
            EulaRichTextBox.Selection.Load(eulaStream, DataFormats.Rtf);
            // Collapses the selection to the document start so the loaded text is not left
            // selected.
            EulaRichTextBox.Selection.Select(EulaRichTextBox.Document.ContentStart, EulaRichTextBox.Document.ContentStart);
            EulaRichTextBox.ScrollToHome();

            // The privacy notice and third-party licences, on the first tab, are loaded the same way.
            TplaRichTextBox.Selection.Load(new MemoryStream(Encoding.Default.GetBytes(Properties.Resources.TplaRTF)), DataFormats.Rtf);
            TplaRichTextBox.Selection.Select(TplaRichTextBox.Document.ContentStart, TplaRichTextBox.Document.ContentStart);
        }
    }
}

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for GoogleAnalyticsView.xaml
    /// </summary>
    public partial class GoogleAnalyticsView : UserControl
    {
        public GoogleAnalyticsView()
        {
            InitializeComponent();
        }
    }
}

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ManageLicenceView.xaml
    /// </summary>
    public partial class ManageLicenceView : UserControl
    {
        public ManageLicenceView()
        {
            InitializeComponent();
        }
    }
}

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageDialogView.xaml
    /// </summary>
    public partial class MessageDialogView : UserControl
    {
        public MessageDialogView()
        {
            InitializeComponent();
        }
    }
}

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for PasswordPromptView.xaml
    /// </summary>
    public partial class PasswordPromptView : UserControl
    {
        public PasswordPromptView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A password box can't be bound, so each change is handed to the view model.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is PasswordPromptViewModel viewModel)
            {
                viewModel.Password = PasswordBox.SecurePassword;
            }
        }
    }
}

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ScreenControlPopupView.xaml
    /// </summary>
    public partial class ScreenControlPopupView : UserControl
    {
        public ScreenControlPopupView(Dictionary<String, Double> originalScreen, WindowState windowState)
        {
            InitializeComponent();

            // Prism's AutoWireViewModel sets DataContext inside InitializeComponent, so this check
            // has to follow it. If no view model is wired, both arguments are dropped.
            if (DataContext is ScreenControlPopupViewModel viewModel)
            {
                viewModel.OriginalScreen = originalScreen;
                viewModel.WindowState = windowState;
                // Window.GetWindow returns null when the view has no hosting window. The close
                // request is then ignored.
                viewModel.ClosingRequest += (sender, e) => Window.GetWindow(this)?.Close();
            }
        }
    }
}

namespace Ixnetec.SignPro.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SignatoryInfoView.xaml
    /// </summary>
    public partial class SignatoryInfoView : UserControl
    {
        public SignatoryInfoView()
        {
            InitializeComponent();
        }
    }
}
