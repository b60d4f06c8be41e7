/*
 * Prism event whose payload is an untyped object that subscribers must cast.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class DialogResultAvailableEvent : PubSubEvent<object>
	{
	}
}
