/*
 * Covers the signatory dialog and the document screen's view model. The dialog tests navigate
 * SignatureCaptureInfoViewModel with SignatureCaptureParams keyed by their assembly-qualified type
 * name. They then check the prefilled name and reason and when OK becomes enabled. The document
 * tests open a written PDF, navigate a DocumentSignAndFillViewModel to it, and add fields, markups
 * and ink. They check the results in the file through the Pdfium annotation services. Where a save
 * is involved, the reopened document arrives through DocumentOpenedEvent, and a second view model
 * works on it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Primitives;
using Ixnetec.SignPro.Services.Annotations;
using Ixnetec.SignPro.ViewModels;
using Ixnetec.SignPro.ViewModels.Dialogs;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace SignPro.Tests
{
    /// <summary>
    /// The document jobs of the signatory dialog, authoring after reopening, and the markups and
    /// ink a document already holds; with the document screen's helpers.
    /// </summary>
    public partial class DocumentSignAndFillTests
    {
        [Fact]
        public void TheSignatoryDialogTakesThePrefilledNameAndReasonFromTheCaptureParameters()
        {
            // A new EventAggregator for each dialog, so that no subscriptions are shared between
            // tests.
            var dialog = new SignatureCaptureInfoViewModel(new EventAggregator());
            var device = new SignatureDevice((object)null);
            // AskEachTime with a preferred device taken from the list is expected to leave OK
            // enabled at once.
            var captureParams = new SignatureCaptureParams { SignatoryName = "Ann Lee", SignatoryReason = "Approval", SelectionMode = SignatureDeviceSelectionMode.AskEachTime, PreferredDevice = device, DeviceList = new[] { device } };

            // As the popup host hands its parameter to the dialog it navigates to.
            dialog.OnNavigatedTo(new NavigationContext(new NavigationParameters { { captureParams.GetType().AssemblyQualifiedName, captureParams } }));

            Assert.Equal(("Ann Lee", "Approval"), (dialog.Name, dialog.Reason));
            Assert.True(dialog.OkCommand.CanExecute(null));
        }

        [Theory]
        [InlineData(SignatureDeviceSelectionMode.None, true)]
        [InlineData(SignatureDeviceSelectionMode.User, false)]
        public void TheSignatoryDialogWaitsForADeviceOnlyWhereItOffersTheChoice(SignatureDeviceSelectionMode mode, bool okEnabled)
        {
            var dialog = new SignatureCaptureInfoViewModel(new EventAggregator());
            // The OK button asks again only when told to, as the bound button does.
            bool? buttonEnabled = null;
            dialog.OkCommand.CanExecuteChanged += (sender, e) => buttonEnabled = dialog.OkCommand.CanExecute(null);
            var captureParams = new SignatureCaptureParams { SignatoryName = "Ann Lee", SignatoryReason = "Approval", SelectionMode = mode, DeviceList = new[] { new SignatureDevice((object)null) } };

            dialog.OnNavigatedTo(new NavigationContext(new NavigationParameters { { captureParams.GetType().AssemblyQualifiedName, captureParams } }));

            // buttonEnabled stays null unless CanExecuteChanged fires, so the comparison also
            // fails when navigation raises no change at all.
            Assert.Equal(okEnabled, buttonEnabled);
        }

        [Fact]
        public void AFieldSavedAndReopenedKeepsItsNameAndANewFieldGetsAnother()
        {
            PdfDocumentViewModel document = Open(WritePdf("names.pdf", new[] { "Agree" }));
            PdfDocumentViewModel reopened = null;
            // Save(true) is expected to publish the reopened document through this event, and the
            // handler captures it for the second view model.
            _eventAggregator.GetEvent<DocumentOpenedEvent>().Subscribe(saved => reopened = saved);
            var viewModel = NewViewModel();
            Navigate(viewModel, document);
            viewModel.SelectedFormFieldType = FormFieldType.CheckBox;
            // Places a 16 by 16 check box at 72,500 on page 0; its name comes from the view model.
            viewModel.CreateFormFieldCommand.Execute(new FormFieldCreationRequestedBaseEventArgs(0, new Rect(72, 500, 16, 16), Patagames.Pdf.Enums.PageRotate.Normal));
            string name = ((GeneralFormFieldViewModel)viewModel.FormFields.Single()).Name;
            var save = document.Save(true);
            // Keeps pumping until the save task finishes, because the reopened document is only
            // published after it.
            PumpUntil(() => save.IsCompleted);

            var reopenedViewModel = NewViewModel();
            Navigate(reopenedViewModel, reopened);
            reopenedViewModel.SelectedFormFieldType = FormFieldType.CheckBox;
            reopenedViewModel.CreateFormFieldCommand.Execute(new FormFieldCreationRequestedBaseEventArgs(0, new Rect(72, 400, 16, 16), Patagames.Pdf.Enums.PageRotate.Normal));

            var names = reopenedViewModel.FormFields.Cast<GeneralFormFieldViewModel>().Select(f => f.Name).ToList();
            // names[0] is the field read back from the saved file and must keep its name; names[1]
            // is the new field at y 400, which must get a different one.
            Assert.Equal(name, names[0]);
            Assert.NotEqual(name, names[1]);
            reopened.Dispose();
            document.Dispose();
        }

        [Fact]
        public void DeletingAnUnderlineBesideAHighlightRemovesTheUnderline()
        {
            PdfDocumentViewModel document = Open(WritePdf("marked.pdf", new[] { "Marked text" }));
            var viewModel = NewViewModel();
            Navigate(viewModel, document);
            // A highlight at x 72 and an underline at x 200, both on the same line.
            viewModel.AddTextMarkupAnnotationsCommand.Execute(new[] { Markup(AnnotationType.Highlight, 72), Markup(AnnotationType.Underline, 200) });

            // Last() is the underline, because it was added second.
            viewModel.DeleteTextMarkupAnnotationCommand.Execute(viewModel.MarkupAnnotations.Last());

            // A fresh service reads the file's markups, and only the highlight should remain.
            Assert.Equal(AnnotationType.Highlight, new PdfiumTextMarkupAnnotationService().LoadMarkups(document.Document).Single().Type);
            document.Dispose();
        }

        [Fact]
        public void InkAndAMarkupDrawnAfterASaveAreTheOnesErasedAndDeleted()
        {
            PdfDocumentViewModel document = Open(WritePdf("drawn.pdf", new[] { "Drawn" }));
            PdfDocumentViewModel reopened = null;
            _eventAggregator.GetEvent<DocumentOpenedEvent>().Subscribe(saved => reopened = saved);
            var viewModel = NewViewModel();
            Navigate(viewModel, document);
            // Adds a stroke from x,100 to x+50,120 and a highlight starting at x.
            void Draw(DocumentSignAndFillViewModel drawn, int x)
            {
                drawn.InkStrokeAddedCommand.Execute(new InkStrokeEventArgs { Page = 0, Width = 2, Color = System.Drawing.Color.Black,
                    Points = new List<PenPointModel> { new PenPointModel { X = x, Y = 100, P = 1 }, new PenPointModel { X = x + 50, Y = 120, P = 1 } } });
                drawn.AddTextMarkupAnnotationsCommand.Execute(new[] { Markup(AnnotationType.Highlight, x) });
            }
            Draw(viewModel, 72);
            var save = document.Save(true);
            PumpUntil(() => save.IsCompleted);

            var reopenedViewModel = NewViewModel();
            Navigate(reopenedViewModel, reopened);
            Draw(reopenedViewModel, 300);
            // Last() is the stroke at x 300, drawn after the reopen, and that is the one erased.
            reopenedViewModel.InkStrokeErasedCommand.Execute(reopenedViewModel.InkAnnotations.Last());
            reopenedViewModel.DeleteTextMarkupAnnotationCommand.Execute(reopenedViewModel.MarkupAnnotations.Last());

            // The items left must be the saved ones at x 72; the ones at 300 would have a left
            // edge outside 0 to 200.
            Assert.InRange(new PdfiumInkAnnotationService().LoadAnnotations(reopened.Document).Single().Rect.Left, 0, 200);
            Assert.InRange(new PdfiumTextMarkupAnnotationService().LoadMarkups(reopened.Document).Single().Rect.Left, 0, 200);
            reopened.Dispose();
            document.Dispose();
        }

        /// <summary>
        /// A 60 by 14 box at x, y 695, with one quadrilateral whose corners run along y 709 (695
        /// plus 14) and y 695.
        /// </summary>
        private static TextMarkupAnnotationInfo Markup(AnnotationType type, int x) => new TextMarkupAnnotationInfo
        {
            Type = type,
            Rect = new Rect(x, 695, 60, 14),
            Quadrilaterals = new List<Quadrilateral> { new Quadrilateral { X1 = x, Y1 = 709, X2 = x + 60, Y2 = 709, X3 = x, Y3 = 695, X4 = x + 60, Y4 = 695 } }
        };
    }
}
