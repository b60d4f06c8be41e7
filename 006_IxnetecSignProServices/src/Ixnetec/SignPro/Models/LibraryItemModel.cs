using System;
using Ixnetec.SignPro.Common;

namespace Ixnetec.SignPro.Models
{
    /// <summary>A document in the library (stored in its database): its file, thumbnail and category.</summary>
    public class LibraryItemModel
    {
        public string Path { get; set; }

        public string ThumbnailPath { get; set; }

        public DateTime LastModified { get; set; }

        public LibraryCategory Category { get; set; }
    }
}
