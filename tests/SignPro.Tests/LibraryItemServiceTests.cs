/*
 * Drives LibraryItemService only through the event aggregator: LibraryItemUpdatedEvent messages
 * add items, and the test then reads GetLibraryItemsForCategory and calls TryDelete. It expects an
 * item to be listed under Recent besides its own category. It also expects a delete to take the
 * item out of every list and remove its thumbnail file.
 */
using System;
using System.IO;
using System.Linq;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Services;
using Prism.Events;
using Xunit;

namespace SignPro.Tests
{
    public class LibraryItemServiceTests
    {
        public LibraryItemServiceTests()
        {
            // Run before any service is built, so the settings and per-user folders are the test
            // run's own.
            TestEnvironment.Isolate();
        }

        [Fact]
        public void UpdatedItemsAreListedPerCategoryAndDeleted()
        {
            var events = new EventAggregator();
            var service = new LibraryItemService(events);
            // A fresh folder per run; Listed keeps only paths under it, so items other tests left
            // in the shared library don't change what is compared.
            string folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Isolate(), "library-" + Guid.NewGuid().ToString("N"))).FullName;
            string template = Path.Combine(folder, "template.pdf");
            string contract = Path.Combine(folder, "contract.pdf");
            string thumbnail = Path.Combine(folder, "contract.png");
            File.WriteAllText(thumbnail, "thumbnail");

            // Only the contract gets a thumbnail, the file the delete is later expected to remove.
            void Publish(string path, LibraryCategory category) =>
                events.GetEvent<LibraryItemUpdatedEvent>().Publish(new LibraryItemUpdatedEventArgs
                {
                    Item = new LibraryItemModel { Path = path, ThumbnailPath = path == contract ? thumbnail : null, LastModified = DateTime.Now },
                    Category = category
                });
            string[] Listed(LibraryCategory category) =>
                service.GetLibraryItemsForCategory(category).Select(i => i.Path).Where(p => p.StartsWith(folder)).OrderBy(p => p).ToArray();

            Publish(template, LibraryCategory.Templates);
            Publish(contract, LibraryCategory.Recent);
            // The contract is published twice, as Recent and as SignedDocuments, yet Recent is
            // expected to list it once, next to the template that was published only as a
            // template.
            Publish(contract, LibraryCategory.SignedDocuments);

            Assert.Equal(new[] { contract, template }, Listed(LibraryCategory.Recent));
            Assert.Equal(new[] { template }, Listed(LibraryCategory.Templates));
            Assert.Equal(new[] { contract }, Listed(LibraryCategory.SignedDocuments));

            Assert.True(service.TryDelete(contract));
            // A second delete of the same path returns false, the item being gone already.
            Assert.False(service.TryDelete(contract));
            Assert.Equal(new[] { template }, Listed(LibraryCategory.Recent));
            Assert.Empty(Listed(LibraryCategory.SignedDocuments));
            Assert.False(File.Exists(thumbnail));
        }
    }
}
