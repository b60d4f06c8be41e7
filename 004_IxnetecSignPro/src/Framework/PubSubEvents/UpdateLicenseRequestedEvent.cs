/*
 * Internal payload-less Prism event, visible only within this assembly.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	internal class UpdateLicenseRequestedEvent : PubSubEvent
	{
	}
}
