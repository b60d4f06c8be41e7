/*
 * Prism event without a payload; publishing it only triggers subscriber callbacks.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class OpenFileInvokedEvent : PubSubEvent
	{
	}
}
