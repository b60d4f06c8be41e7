using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	/// <summary>
	/// Event that requests the state ot the sign editor whether there are openen documents or not.
	/// </summary>
	public class RequestHasOpenedDocumentsEvent : PubSubEvent
	{
	}
}
