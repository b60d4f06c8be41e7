/*
 * Prism calls RegisterTypes, then CreateShell, then OnInitialized, and the later steps resolve
 * what the first one registered from the shared Container. OnInitialized runs the start in a fixed
 * order: it hooks unhandled UI exceptions, logs config migration messages, restores the licence
 * while blocking, applies the administrator configuration, and then navigates to the route
 * AppStartup.GetRoute picks. The enterprise API route goes through StartApi, which ends the
 * program when it fails. Errors reach the user through ShowMessage, which shows a modal message
 * popup.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Patagames.Pdf.Net;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Helpers.FormFieldNameGeneration;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Strings = Ixnetec.SignPro.Properties.Resources;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Annotations;
using Ixnetec.SignPro.Services.API;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Permissions;
using Ixnetec.SignPro.Services.Screens;
using Ixnetec.SignPro.Services.Search;
using Ixnetec.SignPro.Services.Signatures;
using Ixnetec.SignPro.Services.StuIdle;
using Ixnetec.SignPro.Services.UndoRedoService;
using Ixnetec.SignPro.Services.Watermark;
using Ixnetec.SignPro.ViewModels.Dialogs;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;
using Ixnetec.SignPro.Views.Dialogs;
using Ixnetec.SignPro.Views.PageComponents.MainPage;
using Ixnetec.SignPro.Views.PageComponents.Settings;
using Ixnetec.SignPro.Views.Pages;
using Ixnetec.SignPro.Views.Windows;

namespace Ixnetec.SignPro
{
    /// <summary>
    /// Registers the services and views, creates the main window and routes the start: the
    /// enterprise API session, a PDF file to open, the first-run wizard, or the library.
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Every resolve gets the shared JwtLicenseService.Instance, so the licence state
            // RestoreLicence sets at start is the state every later caller sees.
            containerRegistry.RegisterInstance<ILicenseService>(JwtLicenseService.Instance);
            // One idle-screen service is built here and handed to every resolve.
            containerRegistry.RegisterInstance<IStuIdleService>(new ComSigSdkStuIdleService(true, null));
            // Plain Register builds a new instance on each resolve, so callers share no state
            // through the container for these services.
            containerRegistry.Register<ISignatureCaptureService, ComSigSdkSignatureCaptureService>();
            containerRegistry.Register<IDocumentSigner<PdfDocumentModel>, PdfiumDocumentSigner>();
            containerRegistry.Register<ISignatureReader<PdfDocument>, PdfiumSignatureReader>();
            containerRegistry.Register<IPdfWatermarker<PdfDocument>, PdfiumWatermarker>();
            containerRegistry.Register<INoteAnnotationService<PdfDocument>, PdfiumNoteAnnotationService>();
            containerRegistry.Register<ITextMarkupAnnotationService<TextMarkupAnnotationInfo>, PdfiumTextMarkupAnnotationService>();
            containerRegistry.Register<IInkAnnotationService, PdfiumInkAnnotationService>();
            containerRegistry.Register<IEnterpriseAPI<PdfDocumentModel>, PdfiumEnterpriseAPI>();
            containerRegistry.Register<IFormFieldService<PdfDocumentModel>, PdfiumFormFieldService>();
            containerRegistry.Register<IPdfPermissionService<PdfDocumentModel>, PdfPermissionService>();
            containerRegistry.Register<IPdfSearchService<PdfDocument>, PdfSearchService>();
            containerRegistry.Register<IUniqueNameTemplateProvider<FormFieldType>, LocalizedUniqueNameTemplateProvider>();
            containerRegistry.Register<IFieldUniqueNameGenerator<FormFieldType, INameConflictAware>, UniqueNameGenerator<FormFieldType, INameConflictAware>>();
            containerRegistry.Register<IScreenManager<System.Windows.Forms.Screen>, FormsScreenManager>();
            containerRegistry.Register<IAdminConfigurationService, AdminConfigurationXmlService>();
            containerRegistry.Register<IUndoRedoService, UndoRedoService>();
            // One log file, held open; one library service, kept in step with LibraryItemUpdatedEvent.
            containerRegistry.RegisterSingleton<ILogger, FileLogger>();
            containerRegistry.RegisterSingleton<ILibraryItemService, LibraryItemService>();
            containerRegistry.Register<IPdfDocumentService, PdfDocumentService>();
            // CertificateService is registered under both of its interfaces; both registrations
            // are transient, so the two resolves return separate instances.
            containerRegistry.Register<ICertificateService, CertificateService>();
            containerRegistry.Register<IFileSystemStoreService, CertificateService>();
            containerRegistry.Register<ISignatureSettingsService, SignatureSettingsService>();
            containerRegistry.Register<IMailClientService, MailClientService>();

            // Each view is registered under its class name, which is the name the RequestNavigate
            // calls below pass through nameof.
            containerRegistry.RegisterForNavigation<FtePage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<APIView>();
            containerRegistry.RegisterForNavigation<Library>();
            containerRegistry.RegisterForNavigation<DocumentSignAndFillView>();
            containerRegistry.RegisterForNavigation<MainPageTitleBarButtons>();
            containerRegistry.RegisterForNavigation<SettingsPageTitleBarButtons>();
            containerRegistry.RegisterForNavigation<MessageDialogView>();
            containerRegistry.RegisterForNavigation<EulaAndTermsView>();
            containerRegistry.RegisterForNavigation<ManageLicenceView>();
            containerRegistry.RegisterForNavigation<CreateCertificateView>();
            containerRegistry.RegisterForNavigation<SignatoryInfoView>();
            containerRegistry.RegisterForNavigation<SignatureCaptureInfoView>();
            containerRegistry.RegisterForNavigation<PasswordPromptView>();
            containerRegistry.RegisterForNavigation<ApiAboutView>();
            containerRegistry.RegisterForNavigation<GoogleAnalyticsView>();
        }

        /// <summary>
        /// Closing the main window asks the subscribers first; any of them may cancel it.
        /// </summary>
        protected override Window CreateShell()
        {
            // MainWindow comes from the container, so the container supplies its constructor
            // dependencies.
            var shell = Container.Resolve<MainWindow>();
            // The Closing event's own args are published, and the aggregator is resolved only at
            // the moment the window closes.
            shell.Closing += (sender, e) => Container.Resolve<IEventAggregator>().GetEvent<ApplicationClosingEvent>().Publish(e);
            return shell;
        }

        /// <summary>
        /// Runs once the main window exists and before it is shown.
        /// </summary>
        protected override void OnInitialized()
        {
            // Hooked before the start steps, so exceptions the dispatcher doesn't otherwise handle
            // from here on are logged and shown instead of ending the program.
            DispatcherUnhandledException += OnDispatcherUnhandledException;

            var logger = Container.Resolve<ILogger>();
            // Each message the migration returns is only logged as information, and none of them
            // stops the start.
            foreach (var issue in LegacyConfigHelper.MigrateFromLocal())
            {
                logger.Information(issue);
            }

            var licenseService = Container.Resolve<ILicenseService>();
            // RestoreLicence is async, so it runs on the thread pool and the UI thread blocks on
            // Wait until the licence is set. Without Task.Run, its awaits would try to resume on
            // the blocked UI thread and deadlock.
            Task.Run(() => AppStartup.RestoreLicence(licenseService)).Wait();
            Container.Resolve<IAdminConfigurationService>().ApplyAdminConfiguration();
            AutoMeasurement.SetOptOut(!Settings.Default.UseGoogleAnalytics);

            var regionManager = Container.Resolve<IRegionManager>();
            // Skip(1) drops the program's own path, which GetCommandLineArgs puts first. With no
            // argument the value is null, and GetRoute then chooses FirstRun or Library from the
            // IsFteCompleted setting.
            string argument = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault();
            // For example, an argument that names an existing file or has an extension, such as
            // a.pdf, gives OpenFile, while a Base64 string with no dot gives EnterpriseApi.
            switch (AppStartup.GetRoute(argument, Settings.Default.IsFteCompleted))
            {
                case StartRoute.EnterpriseApi:
                    if (!StartApi(argument, regionManager))
                    {
                        // StartApi has already shown its message, so a failed API start exits the
                        // program and skips base.OnInitialized instead of falling back to the
                        // library.
                        Shutdown();
                        return;
                    }
                    break;
                case StartRoute.OpenFile:
                    // MainPage goes into MainRegion before Library goes into
                    // MainPageContentRegion, the same pair the default route uses. Here the file
                    // path travels to the library as a navigation parameter.
                    regionManager.RequestNavigate(Regions.MainRegion, nameof(MainPage));
                    regionManager.RequestNavigate(Regions.MainPageContentRegion, nameof(Library),
                        new NavigationParameters { { LibraryViewModel.OpenFileParameterKeyName, argument } });
                    break;
                case StartRoute.FirstRun:
                    regionManager.RequestNavigate(Regions.MainRegion, nameof(FtePage));
                    break;
                default:
                    regionManager.RequestNavigate(Regions.MainRegion, nameof(MainPage));
                    regionManager.RequestNavigate(Regions.MainPageContentRegion, nameof(Library));
                    break;
            }

            // Prism's base implementation shows the main window, so the window appears only after
            // the route's navigation has been requested.
            base.OnInitialized();
        }

        /// <summary>
        /// APIView subscribes to APIStartedEvent when it is created, so it is navigated to before
        /// the session's parameters and document are published.
        /// </summary>
        private bool StartApi(string base64JsonApi, IRegionManager regionManager)
        {
            var currentProcess = Process.GetCurrentProcess();
            // Any other running process with this process's name counts as an open copy of the
            // program, and the API mode refuses to start beside it.
            if (Process.GetProcessesByName(currentProcess.ProcessName).Any(p => p.Id != currentProcess.Id))
            {
                ShowMessage(Strings.FullAppName, Strings.LaunchAPIWhileAppOpen);
                return false;
            }

            PdfDocumentModel document;
            ApiParameterModel apiParameters;
            try
            {
                // Any exception while the Base64 argument is turned into the document and its
                // parameters is logged and shown, and the false return makes OnInitialized shut
                // the program down.
                document = Container.Resolve<IEnterpriseAPI<PdfDocumentModel>>().ProcessAPIParameters(base64JsonApi, out apiParameters);
            }
            catch (Exception ex)
            {
                Container.Resolve<ILogger>().Error(ex, "Error starting API");
                ShowMessage(Strings.APIErrorStarting, ex.Message);
                return false;
            }

            regionManager.RequestNavigate(Regions.MainRegion, nameof(APIView));
            // The session is published as one tuple, with the parameters first and the document
            // second.
            Container.Resolve<IEventAggregator>().GetEvent<APIStartedEvent>().Publish(Tuple.Create(apiParameters, document));
            return true;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Container.Resolve<ILogger>().Error(e.Exception, "Unhandled exception");
            ShowMessage(Strings.UnhandledExceptionTitle, Strings.UnhandledExceptionPrompt + Environment.NewLine + e.Exception.Message);
            // Marking the exception handled keeps the program running after the user dismisses the
            // message.
            e.Handled = true;
        }

        private static void ShowMessage(string title, string message)
        {
            // Passing true opens the popup without its caption buttons. The call returns when the
            // modal popup closes, and it can be made from any thread.
            DisplayPopupHelper.Display(ViewNames.MessageDialogView, new MessageDialogInfo
            {
                Title = title,
                Message = message,
                PrimaryButtonText = Strings.OK
            }, true);
        }
    }
}
