/*
 * Gives all tests one isolated root folder per run and replaces the settings store with one kept
 * in memory, both done once by a Lazy on the first Isolate call. Test parallelization is off for
 * the whole assembly, since this setup, PATH, the current directory and Settings.Default are
 * shared by the process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Ixnetec.SignPro.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SignPro.Tests
{
    /// <summary>
    /// Points the per-user folders (roaming and local) at a folder of the test run, and keeps the
    /// program's settings in memory, before either is first read.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>
        /// Lazy runs the setup once, thread-safe by default; later Isolate calls return the same
        /// root.
        /// </summary>
        private static readonly Lazy<string> Root = new Lazy<string>(() =>
        {
            string root = Path.Combine(Path.GetTempPath(), "SignPro.Tests." + Guid.NewGuid().ToString("N"));
            // On Mono the roaming and local application data folders follow these XDG variables.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "roaming")).FullName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(root, "local")).FullName);

            var provider = new MemorySettingsProvider();
            provider.Initialize(nameof(MemorySettingsProvider), null);
            // The provider is added and then set on every property, so no setting is read from or
            // saved to a file; Reload drops values already loaded the old way.
            Settings.Default.Providers.Add(provider);
            foreach (SettingsProperty property in Settings.Default.Properties)
            {
                property.Provider = provider;
            }
            Settings.Default.Reload();
            return root;
        });

        public static string Isolate() => Root.Value;

        /// <summary>
        /// Save keeps the values and Reload gives them back, as the settings file would.
        /// </summary>
        private sealed class MemorySettingsProvider : SettingsProvider
        {
            /// <summary>
            /// Values by setting name; empty at first, so until a Save each setting gives its
            /// default value.
            /// </summary>
            private readonly Dictionary<string, object> _saved = new Dictionary<string, object>();

            public override string ApplicationName { get; set; } = "SignPro.Tests";

            public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
            {
                var values = new SettingsPropertyValueCollection();
                foreach (SettingsProperty property in collection)
                {
                    var value = new SettingsPropertyValue(property);
                    if (_saved.TryGetValue(property.Name, out object saved))
                    {
                        value.PropertyValue = saved;
                        // IsDirty false marks a value given back from memory as unchanged.
                        value.IsDirty = false;
                    }
                    values.Add(value);
                }
                return values;
            }

            public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
            {
                foreach (SettingsPropertyValue value in collection)
                {
                    // Every value in the collection is kept, changed or not; a later save of the
                    // same name overwrites the earlier one.
                    _saved[value.Name] = value.PropertyValue;
                }
            }
        }
    }
}
