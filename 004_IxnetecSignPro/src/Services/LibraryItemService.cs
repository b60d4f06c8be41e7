using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Models;
using Prism.Events;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// The library, kept in the program's database: every document in it is a recent one, and a
    /// document is in at most one other category. An item published by LibraryItemUpdatedEvent is
    /// added or updated, with the category the event names.
    /// </summary>
    public class LibraryItemService : ILibraryItemService
    {
        private const string CollectionName = "libraryItems";

        public LibraryItemService(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<LibraryItemUpdatedEvent>().Subscribe(OnLibraryItemUpdated);
        }

        public IEnumerable<LibraryItemModel> GetLibraryItemsForCategory(LibraryCategory category)
        {
            return SignProDatabase.Use(database =>
            {
                return database.GetCollection<LibraryItemModel>(CollectionName).FindAll()
                    .Where(item => category == LibraryCategory.Recent || item.Category == category)
                    .ToList();
            });
        }

        /// <summary>
        /// Removes the document from the library, and its thumbnail; the document's file stays.
        /// </summary>
        public bool TryDelete(string path)
        {
            try
            {
                return SignProDatabase.Use(database =>
                {
                    var items = database.GetCollection<LibraryItemModel>(CollectionName);
                    LibraryItemModel item = items.FindById(path);
                    if (item == null)
                    {
                        return false;
                    }

                    if (!string.IsNullOrEmpty(item.ThumbnailPath) && File.Exists(item.ThumbnailPath))
                    {
                        File.Delete(item.ThumbnailPath);
                    }

                    return items.Delete(path);
                });
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void OnLibraryItemUpdated(LibraryItemUpdatedEventArgs e)
        {
            var item = new LibraryItemModel
            {
                Path = e.Item.Path,
                ThumbnailPath = e.Item.ThumbnailPath,
                LastModified = e.Item.LastModified,
                Category = e.Category
            };
            SignProDatabase.Use(database => database.GetCollection<LibraryItemModel>(CollectionName).Upsert(item));
        }
    }
}
