/*
 * Prism event with no payload; publishing it only signals its subscribers.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class LicenceChangedEvent : PubSubEvent { }
}
