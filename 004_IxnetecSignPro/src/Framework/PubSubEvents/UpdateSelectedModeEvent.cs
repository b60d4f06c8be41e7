/*
 * Prism event carrying a LicenceStatus value as its payload to subscribers.
 */
using Prism.Events;
using Ixnetec.SignPro.Services.Licensing;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class UpdateSelectedModeEvent : PubSubEvent<LicenceStatus> { }
}
