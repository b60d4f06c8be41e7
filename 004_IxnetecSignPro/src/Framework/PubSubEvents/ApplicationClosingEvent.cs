/*
 * Prism event passing CancelEventArgs whose Cancel flag subscribers can set.
 */
using Prism.Events;
using System.ComponentModel;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class ApplicationClosingEvent : PubSubEvent<CancelEventArgs>
	{
	}
}
