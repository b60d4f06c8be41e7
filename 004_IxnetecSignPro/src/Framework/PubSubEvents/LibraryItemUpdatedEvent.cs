using Prism.Events;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Models;

namespace Ixnetec.SignPro.Framework.PubSubEvents
{
	/// <summary>
	/// Event that is raised when a library item (pdf document or signature) is updated. 
	/// </summary>
	internal class LibraryItemUpdatedEvent : PubSubEvent<LibraryItemUpdatedEventArgs>
	{
	}

	/// <summary>
	/// Event args for the LibraryItemUpdatedEvent. Includes the item updated and the category of the item.
	/// </summary>
	public class LibraryItemUpdatedEventArgs
	{
		/// <summary>
		/// The library item that was updated.
		/// </summary>
		public LibraryItemModel Item { get; set; }

		/// <summary>
		/// The category of the item that was updated.
		/// </summary>
		public LibraryCategory Category { get; set; }
	}
}
