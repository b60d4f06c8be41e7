/*
 * Prism event carrying a PdfDocumentMode value as its payload to subscribers.
 */
using Prism.Events;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class DocumentModeChangedEvent : PubSubEvent<PdfDocumentMode> { }
}
