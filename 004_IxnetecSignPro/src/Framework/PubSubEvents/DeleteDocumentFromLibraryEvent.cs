/*
 * Prism event whose payload is a single string passed to subscribers.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class DeleteDocumentFromLibraryEvent : PubSubEvent<string>
	{
	}
}
