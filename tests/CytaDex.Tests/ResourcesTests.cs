using System;
using System.Linq;
using System.Reflection;
using CytaDex.Properties;
using CytaDex.ViewModels;
using Xunit;

namespace CytaDex.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryKeyTheCodeReadsHasText()
        {
            // The designer's properties, the state names the view model looks up, and the package
            // ids ExecutePackageBegin looks up; a missing text is null and breaks the converter.
            var keys = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).Select(p => p.Name)
                .Concat(Enum.GetNames(typeof(InstallViewModel.InstallationState)))
                .Concat(Enum.GetNames(typeof(InstallViewModel.DetectionState)))
                .Concat(new[] { "pkgStuDriver", "NetFx40Web" })
                .ToList();

            Assert.DoesNotContain(keys, k => string.IsNullOrEmpty(Resources.ResourceManager.GetString(k)));
        }

        [Fact]
        public void TextsHoldThePlaceholdersTheCodeFills()
        {
            // FailurePage splits the detail at [LogFile]; the errors are formatted with one value.
            Assert.Contains("[LogFile]", Resources.StrFailureDetail);
            foreach (string format in new[] { Resources.StrErrorBadLCID, Resources.StrErrorBadLanguage, Resources.StrErrorException })
                Assert.Contains("xx-YY", string.Format(format, "xx-YY"));
        }
    }
}
