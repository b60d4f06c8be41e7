// Stands in for the licence validator (Ixnetec.Licensing.LicenseValidator): it has no key and knows
// none, so every licence string is refused; only a test's own call (GrantForTest) grants features.
using System;
using System.Collections.Generic;

namespace Ixnetec.Licensing
{
    /// <summary>
    /// Holds the licence in force. A licence string can't be verified without the maker's key, so
    /// SetLicense refuses each one and changes nothing: the only licence ever in force is the one a
    /// test grants.
    /// </summary>
    public sealed class LicenseValidator
    {
        private static readonly Lazy<LicenseValidator> Lazy = new Lazy<LicenseValidator>(() => new LicenseValidator());

        private readonly HashSet<string> _features = new HashSet<string>();
        private string _type;
        private DateTime _expiryDate;
        private int _seats;

        private LicenseValidator() { }

        public static LicenseValidator Instance => Lazy.Value;

        /// <summary>True while a licence is in force, that is after a test's grant.</summary>
        public bool HasLicense { get; private set; }

        /// <summary>Refuses the licence string: there is no key to verify it with.</summary>
        public void SetLicense(string licence)
        {
        }

        public bool HasFeature(string feature) => feature != null && _features.Contains(feature);

        public string Name() => HasLicense ? "Test licence" : string.Empty;

        public DateTime ExpiryDate() => _expiryDate;

        public string LicUid() => HasLicense ? "test" : string.Empty;

        public int Seats() => _seats;

        /// <summary>"prod" or "eval" for a licence in force, else null.</summary>
        public string Type() => _type;

        /// <summary>
        /// For tests only: grants the features as a licence of the given type, expiry and seat count
        /// would. Nothing outside the test assemblies can call it.
        /// </summary>
        internal void GrantForTest(string type, DateTime expiryDate, int seats, params string[] features)
        {
            _features.Clear();
            _features.UnionWith(features);
            _type = type;
            _expiryDate = expiryDate;
            _seats = seats;
            HasLicense = true;
        }

        /// <summary>For tests only: withdraws what GrantForTest granted.</summary>
        internal void RevokeForTest()
        {
            _features.Clear();
            _type = null;
            _expiryDate = default(DateTime);
            _seats = 0;
            HasLicense = false;
        }
    }

    /// <summary>Thrown for a licence past its expiry date.</summary>
    [Serializable]
    public class LicenseExpiredException : Exception
    {
    }
}
