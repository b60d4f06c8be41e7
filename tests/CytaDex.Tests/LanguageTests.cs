using System;
using System.Globalization;
using System.Reflection;
using CytaDex.ViewModels;
using Xunit;

namespace CytaDex.Tests
{
    public class LanguageTests
    {
        private static readonly Type LanguageSupport = typeof(InstallViewModel).GetNestedType("LanguageSupport", BindingFlags.NonPublic);

        private static int GetSupportedLCID(string name) =>
            (int)LanguageSupport.GetMethod("GetSupportedLCID").Invoke(null, new object[] { name });

        private static bool IsSupported(int lcid) =>
            (bool)LanguageSupport.GetMethod("IsSupported", new[] { typeof(int) }).Invoke(null, new object[] { lcid });

        [Fact]
        public void GetSupportedLCID_FallsBackToTheOnlyEntryOfTheLanguage()
        {
            Assert.Equal(1046, GetSupportedLCID("pt-BR"));
            Assert.Equal(1031, GetSupportedLCID("de-AT"));
        }

        [Fact]
        public void UnsupportedOrAmbiguousLanguages_GiveNoLCID()
        {
            // de-AT is not in the table itself, so setInstallLanguage falls back by language.
            Assert.False(IsSupported(CultureInfo.GetCultureInfo("de-AT").LCID));
            // Chinese has several entries, so it can't be chosen by language alone.
            Assert.Equal(0, GetSupportedLCID("zh"));
            Assert.Equal(0, GetSupportedLCID("not a culture"));
        }
    }
}
