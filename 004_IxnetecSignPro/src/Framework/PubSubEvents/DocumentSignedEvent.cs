/*
 * Prism event that hands a PdfDocumentViewModel to its subscribers as the payload.
 */
using Prism.Events;
using Ixnetec.SignPro.ViewModels;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class DocumentSignedEvent : PubSubEvent<PdfDocumentViewModel> { }
}
