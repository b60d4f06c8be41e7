using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	/// <summary>
	/// Event notifying inner app components on whether there are opened documents (boolean message is true) or not (false).
	/// </summary>
	public class HasOpenedDocumentsEvent : PubSubEvent<bool>
	{
	}
}
