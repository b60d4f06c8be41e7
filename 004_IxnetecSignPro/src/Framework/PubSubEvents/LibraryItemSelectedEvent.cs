/*
 * Prism event that hands a LibraryItemViewModel to its subscribers as the payload.
 */
using Prism.Events;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	public class LibraryItemSelectedEvent : PubSubEvent<LibraryItemViewModel>
	{
	}
}
