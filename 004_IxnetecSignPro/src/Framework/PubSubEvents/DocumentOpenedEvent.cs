/*
 * Prism event carrying a PdfDocumentViewModel instance as its payload to subscribers.
 */
using Prism.Events;
using Ixnetec.SignPro.ViewModels;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class DocumentOpenedEvent : PubSubEvent<PdfDocumentViewModel> { }
}
