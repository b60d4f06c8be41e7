using System;
using System.IO;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Models;
using LiteDB;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// The program's database (Constants.DatabasePath). It is opened for each use and closed
    /// right after, one use at a time, so that the services and another running copy of the
    /// program can share the file.
    /// </summary>
    internal static class SignProDatabase
    {
        private static readonly object Lock = new object();
        private static readonly BsonMapper Mapper = CreateMapper();

        public static T Use<T>(Func<LiteDatabase, T> action)
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Constants.DatabasePath));
                using (var database = new LiteDatabase(Constants.DatabasePath, Mapper))
                {
                    return action(database);
                }
            }
        }

        private static BsonMapper CreateMapper()
        {
            var mapper = new BsonMapper();
            // A document is in the library once.
            mapper.Entity<LibraryItemModel>().Id(item => item.Path, false);
            return mapper;
        }
    }
}
