using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	/// <summary>
	/// Counterpart of LoadDocumentRendableItemsEndedEvent; carries no payload either.
	/// </summary>
	public class LoadDocumentRendableItemsStartedEvent : PubSubEvent
	{
	}

	/// <summary>
	/// Event that notifies the completion of the loading of the document rendable items. Notifies observers (such as fields positioning service) that the document fields may be positioned/dislocated.
	/// </summary>
	public class LoadDocumentRendableItemsEndedEvent : PubSubEvent
	{
	}
}
