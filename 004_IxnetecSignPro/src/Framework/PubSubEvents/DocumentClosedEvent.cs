using Prism.Events;
using Ixnetec.SignPro.ViewModels;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	/// <summary>
	/// A struct, so each subscriber receives a copy. Setting its properties never reaches the
	/// publisher or other subscribers.
	/// </summary>
	public struct DocumentClosedEventArgs
	{
		/// <summary>
		/// Gets or sets the PDF document model that was closed
		/// </summary>
		public PdfDocumentViewModel PdfDocumentViewModel { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to prompt to save the document changes
		/// </summary>
		public bool ShouldPromptSaveChanges { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the document should be closed
		/// </summary>
		public bool ShouldCloseDocument { get; set;
		}
	}

	public class DocumentClosedEvent : PubSubEvent<DocumentClosedEventArgs>
	{
	}
}
