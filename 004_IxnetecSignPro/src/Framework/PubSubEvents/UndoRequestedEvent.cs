/*
 * Payload-less Prism event; publishing it just invokes the handlers of its subscribers.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class UndoRequestedEvent : PubSubEvent { }
}
