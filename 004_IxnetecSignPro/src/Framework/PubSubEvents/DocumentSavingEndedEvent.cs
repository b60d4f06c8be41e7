/*
 * Two payload-less Prism events declared as a pair, so subscribers receive no data.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class DocumentSavingStartedEvent : PubSubEvent { }

	public class DocumentSavingEndedEvent : PubSubEvent { }
}
