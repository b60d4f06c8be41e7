/*
 * Drives the document signing and form filling view model end to end against real PDF files. Each
 * test writes a small PDF with WritePdf and opens it with Open, which also puts a
 * dispatcher-backed synchronization context on the test thread. It then hands the document to a
 * fresh view model through Navigate and executes commands on it directly. Saves and undo work
 * finish asynchronously, so PumpUntil runs the thread's dispatcher until the awaited state
 * appears. The single EventAggregator links view models, main pages and the test's own
 * subscriptions. Results are checked by reloading form fields or ink annotations from the document
 * model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers.FormFieldNameGeneration;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Annotations;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Permissions;
using Ixnetec.SignPro.Services.Rotation;
using Ixnetec.SignPro.Services.Screens;
using Ixnetec.SignPro.Services.Search;
using Ixnetec.SignPro.Services.Signatures;
using Ixnetec.SignPro.Services.StuIdle;
using Ixnetec.SignPro.Services.UndoRedoService;
using Ixnetec.SignPro.ViewModels;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;
using Ixnetec.SignPro.ViewModels.Pages;
using Prism.Events;
using Prism.Regions;
using Xunit;
using PS = PdfSharp.Pdf;

namespace SignPro.Tests
{
    /// <summary>
    /// The document screen's view model as the main page joins it; the region navigation that WPF
    /// would do is done by hand.
    /// </summary>
    public partial class DocumentSignAndFillTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, created in
        /// the constructor and deleted in Dispose.
        /// </summary>
        private readonly string _folder;
        /// <summary>
        /// Every view model, main page and opened document built by this instance gets this
        /// aggregator, so an event published by one reaches the others and the test's
        /// subscriptions.
        /// </summary>
        private readonly EventAggregator _eventAggregator = new EventAggregator();
        /// <summary>
        /// The same service loads the test files, saves prepared forms and is handed to every view
        /// model and document.
        /// </summary>
        private readonly PdfDocumentService _documentService = new PdfDocumentService();

        public DocumentSignAndFillTests()
        {
            TestEnvironment.Isolate();
            // Not under the temp folder, where a quick save would ask for a destination: beside the
            // tests, or in the user's folder when the tests are under the temp folder themselves.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // GetTempPath ends with a separator, and GetDirectoryName drops it, so "C:\Temp\"
            // becomes "C:\Temp" and the case-sensitive Contains matches the temp folder itself.
            if (root.Contains(Path.GetDirectoryName(Path.GetTempPath())))
                root = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The "N" format gives 32 hex digits without hyphens, so concurrent or repeated runs
            // never share a folder.
            _folder = Directory.CreateDirectory(Path.Combine(root, "documents-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public void Dispose()
        {
            // Collecting and running finalizers first gives objects that still hold the test PDFs
            // open a chance to release them before the folder goes.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try
            {
                // Recursive delete; an IOException leaves the folder behind rather than failing
                // the test, while other exceptions still propagate.
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void OpeningADocumentLoadsItsItemsBetweenTheLoadingEventsAndFilesItInTheLibrary()
        {
            // published records the order of the three event kinds as strings, and items keeps
            // each library payload for the checks at the end.
            var published = new List<string>();
            var items = new List<LibraryItemUpdatedEventArgs>();
            // Subscribed before either navigation, so no event from the first open is missed.
            _eventAggregator.GetEvent<LoadDocumentRendableItemsStartedEvent>().Subscribe(() => published.Add("started"));
            _eventAggregator.GetEvent<LibraryItemUpdatedEvent>().Subscribe(e => { published.Add("item"); items.Add(e); });
            _eventAggregator.GetEvent<LoadDocumentRendableItemsEndedEvent>().Subscribe(() => published.Add("ended"));

            // plain keeps no form fields, while form gets one text field saved into it; the
            // assertions expect the two to land in different library categories.
            string plain = WritePdf("plain.pdf", new[] { "Some text" });
            string form = WritePdf("form.pdf", new[] { "A form" });
            PdfDocumentModel formModel = _documentService.Load(form, 0).Result;
            // formModel is passed by ref, so the variable afterwards refers to whatever model the
            // service leaves there, and that is the one saved and disposed.
            new PdfiumFormFieldService().AddFormField(new TextFormFieldModel { Name = "Surname", Page = 0, Rect = new System.Windows.Rect(72, 600, 150, 20) }, ref formModel);
            Assert.True(_documentService.TrySave(formModel, form));
            formModel.Dispose();

            // Each document goes to its own new view model, as a separate navigation would.
            Navigate(NewViewModel(), Open(plain));
            Navigate(NewViewModel(), Open(form));

            // Each navigation must publish exactly one library item, between its started and ended
            // events.
            Assert.Equal(new[] { "started", "item", "ended", "started", "item", "ended" }, published);
            Assert.Equal(new[] { plain, form }, items.Select(e => e.Item.Path));
            // Categories are compared by enum name, in opening order: the plain file under Recent,
            // the one with a field under Templates.
            Assert.Equal(new[] { nameof(LibraryCategory.Recent), nameof(LibraryCategory.Templates) }, items.Select(e => e.Category.ToString()));
            // The thumbnail must exist on disk for both documents.
            Assert.All(items, e => Assert.True(File.Exists(e.Item.ThumbnailPath)));
        }

        [Fact]
        public void SavingWritesTheDrawnFieldsAndReopensTheDocumentInItsTab()
        {
            string path = WritePdf("contract.pdf", new[] { "Sign here" });
            // Built before the publish on the next line so it sees the document opened; the checks
            // below expect it to hold exactly one tab.
            var mainPage = NewMainPage();
            PdfDocumentViewModel document = Open(path);
            _eventAggregator.GetEvent<DocumentOpenedEvent>().Publish(document);
            var viewModel = NewViewModel();
            Navigate(viewModel, document);

            viewModel.SelectedFormFieldType = FormFieldType.TextField;
            // Draws a 160 by 24 text field at (72, 500) on the first page without rotation; the
            // generated name is read next.
            viewModel.CreateFormFieldCommand.Execute(new FormFieldCreationRequestedBaseEventArgs(0, new System.Windows.Rect(72, 500, 160, 24), Patagames.Pdf.Enums.PageRotate.Normal));
            string fieldName = ((GeneralFormFieldViewModel)viewModel.FormFields.Single()).Name;
            // Saving runs asynchronously, and PumpUntil keeps the dispatcher going until the main
            // page reports it is no longer saving.
            mainPage.SaveCommand.Execute(true);
            PumpUntil(() => !mainPage.IsDocumentSaving);

            // After the save the only tab holds a new document view model in place of the old one,
            // and that one is current.
            PdfDocumentViewModel reopened = mainPage.OpenedPdfDocuments.Single();
            Assert.NotSame(document, reopened);
            Assert.Same(reopened, mainPage.CurrentPdfDocument);
            Assert.False(string.IsNullOrEmpty(fieldName));
            // The field is found in the reopened file by the name the view model generated for it.
            Assert.Contains(new PdfiumFormFieldService().LoadFormFields(reopened.DocumentModel), field => field.Name == fieldName);
            reopened.Dispose();
            document.Dispose();
        }

        [Fact]
        public void RadioButtonsDrawnInOneGroupAreSavedAsOneGroupOfButtons()
        {
            PdfDocumentViewModel document = Open(WritePdf("choice.pdf", new[] { "Yes or no" }));
            PdfDocumentViewModel reopened = null;
            // No main page here, so the test catches the reopened document from the event itself.
            _eventAggregator.GetEvent<DocumentOpenedEvent>().Subscribe(saved => reopened = saved);
            var viewModel = NewViewModel();
            Navigate(viewModel, document);

            viewModel.SelectedFormFieldType = FormFieldType.RadioButton;
            // Two 16 by 16 buttons on one row at x 72 and 120; each choice value goes to the field
            // just created, which is the last in FormFields.
            foreach (var (x, choice) in new[] { (72, "yes"), (120, "no") })
            {
                viewModel.CreateFormFieldCommand.Execute(new FormFieldCreationRequestedBaseEventArgs(0, new System.Windows.Rect(x, 500, 16, 16), Patagames.Pdf.Enums.PageRotate.Normal));
                ((GeneralFormFieldViewModel)viewModel.FormFields.Last()).RadioButtonChoiceValue = choice;
            }
            // Save returns a task whose continuations are posted to this thread's dispatcher by
            // the context Open installed, so it only completes while PumpUntil runs that
            // dispatcher.
            var save = document.Save(true);
            PumpUntil(() => save.IsCompleted);

            Assert.True(save.Result);
            // Both buttons must come back as a single radio field named after the group the view
            // model gave the first button, with choices in drawing order.
            var group = Assert.IsType<RadioButtonFormFieldModel>(Assert.Single(new PdfiumFormFieldService().LoadFormFields(reopened.DocumentModel)));
            Assert.Equal(((GeneralFormFieldViewModel)viewModel.FormFields.First()).RadioButtonGroup, group.Name);
            Assert.Equal(new[] { "yes", "no" }, group.RadioButtons.Select(button => button.ChoiceValue));
            reopened.Dispose();
            document.Dispose();
        }

        [Fact]
        public void SavingWritesTheDeletedMovedAndRetypedFieldsOfTheDocument()
        {
            string path = WritePdf("template.pdf", new[] { "A form" });
            PdfDocumentModel formModel = _documentService.Load(path, 0).Result;
            var formFieldService = new PdfiumFormFieldService();
            // Three fields for the view model to change: Surname is moved and must keep its value,
            // Comments is retyped and Agree is deleted.
            formFieldService.AddFormField(new TextFormFieldModel { Name = "Surname", Value = "Smith", Rect = new System.Windows.Rect(72, 600, 150, 20) }, ref formModel);
            formFieldService.AddFormField(new TextFormFieldModel { Name = "Comments", Rect = new System.Windows.Rect(72, 500, 150, 60) }, ref formModel);
            formFieldService.AddFormField(new CheckBoxFormFieldModel { Name = "Agree", Rect = new System.Windows.Rect(72, 450, 20, 20) }, ref formModel);
            Assert.True(_documentService.TrySave(formModel, path));
            formModel.Dispose();
            PdfDocumentViewModel document = Open(path);
            PdfDocumentViewModel reopened = null;
            _eventAggregator.GetEvent<DocumentOpenedEvent>().Subscribe(saved => reopened = saved);
            var viewModel = NewViewModel();
            Navigate(viewModel, document);
            // Finds a field by its model name; Single throws if the name is absent, so it is only
            // called for fields still present.
            GeneralFormFieldViewModel Field(string name) => viewModel.FormFields.OfType<GeneralFormFieldViewModel>().Single(f => f.Model.Name == name);

            Field("Agree").DeleteCommand.Execute(null);
            // The position change goes through the view model command, as a drag on the page
            // would, not through the field directly.
            viewModel.FormFieldPositionChangedCommand.Execute(new FormFieldPositionChangedEventArgs(Field("Surname"), new System.Windows.Rect(300, 650, 150, 20)));
            Field("Comments").Type = FormFieldType.CheckBox;
            var save = document.Save(true);
            PumpUntil(() => save.IsCompleted);

            Assert.True(save.Result);
            Dictionary<string, GeneralFormFieldModel> saved = new PdfiumFormFieldService().LoadFormFields(reopened.DocumentModel).ToDictionary(f => f.Name);
            // Keys are sorted so the check does not depend on the order fields come back in; Agree
            // must be gone.
            Assert.Equal(new[] { "Comments", "Surname" }, saved.Keys.OrderBy(name => name));
            // Compares rectangle and value together: the Surname field moved to (300, 650) still
            // holds "Smith".
            Assert.Equal((new System.Windows.Rect(300, 650, 150, 20), "Smith"), (saved["Surname"].Rect, saved["Surname"].Value));
            Assert.Equal(FormFieldType.CheckBox, saved["Comments"].Type);
            reopened.Dispose();
            document.Dispose();
        }

        [Fact]
        public void ARadioButtonOfTheDocumentMovedStaysInItsGroup()
        {
            string path = WritePdf("sizes.pdf", new[] { "Size" });
            PdfDocumentModel formModel = _documentService.Load(path, 0).Result;
            // Group value "Medium" selects the second of the two buttons added below at x 72 and
            // 120.
            var group = new RadioButtonFormFieldModel { Name = "Size", Value = "Medium" };
            foreach (var (choice, x) in new[] { ("Small", 72), ("Medium", 120) })
                group.RadioButtons.Add(new RadioButtonFormFieldModel.RadioButton(-1) { ChoiceValue = choice, ButtonRect = new System.Windows.Rect(x, 400, 16, 16) });
            new PdfiumFormFieldService().AddFormField(group, ref formModel);
            Assert.True(_documentService.TrySave(formModel, path));
            formModel.Dispose();
            PdfDocumentViewModel document = Open(path);
            PdfDocumentViewModel reopened = null;
            _eventAggregator.GetEvent<DocumentOpenedEvent>().Subscribe(saved => reopened = saved);
            var viewModel = NewViewModel();
            Navigate(viewModel, document);

            // Picks the button by choice value, since both buttons share the group name.
            var medium = viewModel.FormFields.OfType<GeneralFormFieldViewModel>().Single(f => f.RadioButtonChoiceValue == "Medium");
            viewModel.FormFieldPositionChangedCommand.Execute(new FormFieldPositionChangedEventArgs(medium, new System.Windows.Rect(200, 300, 16, 16)));
            var save = document.Save(true);
            PumpUntil(() => save.IsCompleted);

            Assert.True(save.Result);
            var saved = Assert.IsType<RadioButtonFormFieldModel>(Assert.Single(new PdfiumFormFieldService().LoadFormFields(reopened.DocumentModel)));
            Assert.Equal(("Size", "Medium"), (saved.Name, saved.Value));
            // Moving a button must neither split the group nor reorder it: index 1 is still
            // Medium, and only its rectangle changed, to (200, 300).
            Assert.Equal(new[] { "Small", "Medium" }, saved.RadioButtons.Select(button => button.ChoiceValue));
            Assert.Equal(new System.Windows.Rect(200, 300, 16, 16), saved.RadioButtons[1].ButtonRect);
            reopened.Dispose();
            document.Dispose();
        }

        [Fact]
        public void UndoingASignatureBringsBackTheDocumentAsItWasBefore()
        {
            string path = WritePdf("signed.pdf", new[] { "Signed" });
            PdfDocumentViewModel document = Open(path);
            var viewModel = NewViewModel();
            Navigate(viewModel, document);
            // Kept so it can be handed over as the model the signature replaced.
            PdfDocumentModel unsigned = document.DocumentModel;
            // What a signature does to the open document: a new model takes its place.
            PdfDocumentModel signedModel = _documentService.Load(path, 0).Result;
            // A separately loaded copy gets one ink stroke of width 2 from (10, 10) to (20, 20) on
            // the first page, which then marks the signed state.
            new PdfiumInkAnnotationService().Create(signedModel.Document, 0, string.Empty, 2, System.Drawing.Color.Black,
                new List<PenPointModel> { new PenPointModel { X = 10, Y = 10, P = 1 }, new PenPointModel { X = 20, Y = 20, P = 1 } });
            // The document now shows the signed copy, and the view model is told the unsigned
            // model was replaced.
            document.DocumentModel = signedModel;
            Signed(viewModel, unsigned);
            unsigned.Dispose();

            // Undo is requested through the aggregator, not through a command, and its effect
            // arrives asynchronously.
            _eventAggregator.GetEvent<UndoRequestedEvent>().Publish();
            // Pumps until the document no longer holds the signed model, that is until undo
            // swapped in another one.
            PumpUntil(() => document.DocumentModel != signedModel);

            // The restored model must carry no ink, as the file did before signing.
            Assert.Empty(new PdfiumInkAnnotationService().LoadAnnotations(document.Document));
            document.Dispose();
        }

        [Fact]
        public void UndoAndRedoFromTheTitleBarReachTheShownDocumentOnly()
        {
            var mainPage = NewMainPage();
            PdfDocumentViewModel document = Open(WritePdf("notes.pdf", new[] { "Notes" }));
            var viewModel = NewViewModel();
            Navigate(viewModel, document);
            var inkService = new PdfiumInkAnnotationService();
            // Recounts on every call from the document's current model, so it sees changes that
            // replace the model.
            int InkInDocument() => inkService.LoadAnnotations(document.Document).Count();

            // One two-point stroke on the first page, added as the pen would add it.
            viewModel.InkStrokeAddedCommand.Execute(new InkStrokeEventArgs
            {
                Page = 0,
                Width = 2,
                Color = System.Drawing.Color.DarkBlue,
                Points = new List<PenPointModel> { new PenPointModel { X = 100, Y = 100, P = 1 }, new PenPointModel { X = 150, Y = 120, P = 1 } }
            });
            Assert.True(document.HasChanges);
            Assert.Equal(1, InkInDocument());

            // Undo is issued from the main page, and the view model of the shown document must act
            // on it.
            mainPage.UndoCommand.Execute(null);
            Assert.Empty(viewModel.InkAnnotations);
            Assert.Equal(0, InkInDocument());

            mainPage.RedoCommand.Execute(null);
            Assert.Single(viewModel.InkAnnotations);
            Assert.Equal(1, InkInDocument());

            // Another document shown: this one's history is left alone.
            viewModel.OnNavigatedFrom(new NavigationContext(new NavigationParameters()));
            // The stroke must stay, because the view model is no longer the shown one.
            mainPage.UndoCommand.Execute(null);
            Assert.Equal(1, InkInDocument());

            // Shown again after its history was cleared: nothing is left to undo.
            Navigate(viewModel, document);
            // The history is cleared after navigating back, so the following undo has nothing to
            // reverse and the stroke stays.
            _eventAggregator.GetEvent<ClearUndoRedoServiceEvent>().Publish();
            mainPage.UndoCommand.Execute(null);
            Assert.Equal(1, InkInDocument());
            document.Dispose();
        }

        [Fact]
        public void SearchShowsThePageWhereTheTextIsFound()
        {
            // Two pages, with the keyword only on the second.
            PdfDocumentViewModel document = Open(WritePdf("pages.pdf", new[] { "First page" }, new[] { "The keyword is here" }));
            var viewModel = NewViewModel();
            Navigate(viewModel, document);

            viewModel.SearchText = "keyword";
            viewModel.SearchCommand.Execute(null);

            // Page indexes start at zero, so 1 is the second page.
            Assert.Equal(1, viewModel.SelectedPageIndex);
            document.Dispose();
        }

        /// <summary>
        /// What the signing engine does on a successful signature, which needs a pad: hand over
        /// the unsigned model it replaced.
        /// </summary>
        private static void Signed(DocumentSignAndFillViewModel viewModel, PdfDocumentModel unsigned) =>
            typeof(DocumentSignAndFillViewModel).GetMethod("OnDocumentSigned", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(viewModel, new object[] { unsigned });

        /// <summary>
        /// JwtLicenseService.Instance is shared by the signer and the view model; the aggregator
        /// and document service are this instance's fields, and the other services are new for each
        /// call.
        /// </summary>
        private DocumentSignAndFillViewModel NewViewModel()
        {
            ILicenseService licenseService = JwtLicenseService.Instance;
            return new DocumentSignAndFillViewModel(
                new PdfiumNoteAnnotationService(),
                new PdfiumTextMarkupAnnotationService(),
                new PdfiumInkAnnotationService(),
                new PdfiumSignatureReader(),
                new PdfiumDocumentSigner(licenseService, new ComSigSdkSignatureCaptureService(), new ComSigSdkStuIdleService(true, null)),
                new CertificateService(),
                _documentService,
                _eventAggregator,
                new SignatureSettingsService(),
                new PdfiumFormFieldService(),
                new UniqueNameGenerator<FormFieldType, INameConflictAware>(new LocalizedUniqueNameTemplateProvider()),
                new PdfPermissionService(),
                new UndoRedoService(),
                licenseService,
                new FormsScreenManager(),
                new PdfSearchService());
        }

        /// <summary>
        /// Shares this instance's aggregator, also through its library item service, so it sees
        /// events published by documents and view models.
        /// </summary>
        private MainPageViewModel NewMainPage() =>
            new MainPageViewModel(_eventAggregator, new RegionManager(null), new LibraryItemService(_eventAggregator),
                new MailClientService(), new PdfiumPageRotationService());

        /// <summary>
        /// Opens the document on this thread as on the program's UI thread, where what a command
        /// awaits goes on through the dispatcher (that PumpUntil runs), not beside the test on
        /// another thread.
        /// </summary>
        private PdfDocumentViewModel Open(string path)
        {
            // Replaces any context already on this thread, so every document opened by a test
            // posts to the dispatcher of the test thread.
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext());
            // The load is waited for synchronously; the aggregator is set through the initializer
            // after construction.
            return new PdfDocumentViewModel(_documentService.Load(path, 0).Result, path, _documentService) { EventAggregator = _eventAggregator };
        }

        private static void Navigate(DocumentSignAndFillViewModel viewModel, PdfDocumentViewModel document)
        {
            // The document is passed under the key formed by PdfDocumentViewModel's
            // assembly-qualified name.
            viewModel.OnNavigatedTo(new NavigationContext(new NavigationParameters
            {
                { typeof(PdfDocumentViewModel).AssemblyQualifiedName, document }
            }));
        }

        /// <summary>
        /// Runs this thread's dispatcher, as the program's UI thread would, until the condition
        /// holds.
        /// </summary>
        private static void PumpUntil(Func<bool> condition)
        {
            // Thirty seconds of wall-clock time, checked before each pass.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                // Fails the test with "timed out" once the deadline passes and the condition still
                // does not hold.
                Assert.True(DateTime.Now < deadline, "timed out");
                var frame = new DispatcherFrame();
                // SystemIdle is the lowest priority, so the frame only ends after all pending work
                // of higher priority, such as the Normal posts from DispatcherContext, has run.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                // Gives work on other threads time to progress before the condition is checked
                // again.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// What WPF's DispatcherSynchronizationContext does, which Mono's WindowsBase lacks: posts
        /// to the dispatcher of the thread that made it.
        /// </summary>
        private sealed class DispatcherContext : SynchronizationContext
        {
            /// <summary>
            /// Captured when the context is built, so it is the dispatcher of the thread that
            /// created it.
            /// </summary>
            private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

            /// <summary>
            /// Queues the callback at Normal priority and returns at once; Send is not overridden,
            /// so the base class runs it inline.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) =>
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => d(state)));
        }

        /// <summary>
        /// A PDF of one Helvetica text line a page.
        /// </summary>
        private string WritePdf(string name, params string[][] pages)
        {
            // One font dictionary, stored as an indirect object, is shared by reference from every
            // page's resources.
            var document = new PS.PdfDocument();
            var font = new PS.PdfDictionary(document);
            font.Elements["/Type"] = new PS.PdfName("/Font");
            font.Elements["/Subtype"] = new PS.PdfName("/Type1");
            font.Elements["/BaseFont"] = new PS.PdfName("/Helvetica");
            document.Internals.AddObject(font);
            foreach (string[] lines in pages)
            {
                PS.PdfPage page = document.AddPage();
                var fonts = new PS.PdfDictionary(document);
                // F1 is the resource name the content stream selects the font by.
                fonts.Elements["/F1"] = font.Reference;
                var resources = new PS.PdfDictionary(document);
                resources.Elements["/Font"] = fonts;
                page.Elements["/Resources"] = resources;
                var content = new StringBuilder();
                for (int i = 0; i < lines.Length; i++)
                {
                    // Each line is set in 12 point at x 72, starting at y 700 and dropping 20 per
                    // line, so the third line (i = 2) sits at y 660; invariant culture keeps the
                    // numbers culture-independent. Lines go verbatim into a PDF string literal, so
                    // they should be ASCII without parentheses or backslashes.
                    content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 12 Tf 72 {0} Td ({1}) Tj ET\n", 700 - 20 * i, lines[i]);
                }
                var stream = new PS.PdfDictionary(document);
                stream.CreateStream(Encoding.ASCII.GetBytes(content.ToString()));
                // Registered as an indirect object so the page can point to it by reference.
                document.Internals.AddObject(stream);
                page.Elements["/Contents"] = stream.Reference;
            }

            // Written into this test's folder under the given name, and the full path is returned
            // for opening.
            string path = Path.Combine(_folder, name);
            document.Save(path);
            return path;
        }
    }
}
