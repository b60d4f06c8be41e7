/*
 * Prism event with no payload; publishing it only notifies subscribers.
 */
using Prism.Events;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class ClearUndoRedoServiceEvent : PubSubEvent { }
}
