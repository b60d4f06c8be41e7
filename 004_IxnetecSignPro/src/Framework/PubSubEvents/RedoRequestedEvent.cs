/*
 * Payload-less Prism event; subscribers receive only the notification itself.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class RedoRequestedEvent : PubSubEvent { }
}
