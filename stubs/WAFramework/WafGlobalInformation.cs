// Stand-in for WAFramework's global key/value store (WAFramework can't be had).
using System;
using System.Collections.Generic;

namespace WAFramework
{
    public class WafGlobalInformation
    {
        private static readonly WafGlobalInformation instance = new WafGlobalInformation();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static WafGlobalInformation Instance
        {
            get { return instance; }
        }

        public event EventHandler ValuesUpdated;

        public void SetValue(string key, object value)
        {
            values[key] = value;
            ValuesUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
