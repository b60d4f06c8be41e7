using System;
using System.IO;
using Ixnetec.IDML;
using Ixnetec.Licensing;
using Xunit;

namespace IDML.Tests
{
    /// <summary>The licence is global: every test that grants or revokes it runs in this collection, one at a time.</summary>
    [CollectionDefinition(Name)]
    public class LicenceCollection
    {
        public const string Name = "Licence";
    }

    /// <summary>
    /// Starts each test behind 005's licence check: the program hands its licence string to
    /// Utility.setLicense (the validator refuses it, but 005 stamps its payload into each document
    /// packet) and the feature is granted through the validator's test call; Dispose revokes it.
    /// </summary>
    [Collection(LicenceCollection.Name)]
    public abstract class LicensedTest : IDisposable
    {
        protected const string LicencePayload = "eyJmZWF0dXJlcyI6WyJJRE1MX0FDQ0VTUyJdfQ";

        protected LicensedTest()
        {
            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "IDML.Tests." + Guid.NewGuid().ToString("N"))).FullName;
            Utility.setLicense("eyJhbGciOiJIUzI1NiJ9." + LicencePayload + ".c2lnbmF0dXJl");
            LicenseValidator.Instance.GrantForTest("prod", DateTime.Today.AddYears(1), 1, "IDML_ACCESS");
        }

        protected string Folder { get; }

        public void Dispose()
        {
            LicenseValidator.Instance.RevokeForTest();
            Directory.Delete(Folder, true);
        }
    }
}
