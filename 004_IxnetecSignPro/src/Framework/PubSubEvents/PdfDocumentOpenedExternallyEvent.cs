/*
 * Prism event whose payload is one string handed to its subscribers.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class PdfDocumentOpenedExternallyEvent : PubSubEvent<string> { }
}
