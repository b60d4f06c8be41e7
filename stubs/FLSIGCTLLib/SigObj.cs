// Stands in for the signature pad SDK's signature object (FLSIGCTLLib.SigObjClass, a COM class):
// a plain holder of the signature text, ISO data and properties. There is no pad and no COM here,
// and the SDK's own signature formats can't be had: nothing is converted or encrypted.
using System.Collections.Generic;

namespace FLSIGCTLLib
{
    public interface ISigObj3
    {
        string SigText { get; set; }

        void set_ExtraData(string key, string value);
    }

    public class SigObjClass : ISigObj3
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _extraData = new Dictionary<string, string>();
        private object _iso;

        public string SigText { get; set; } = string.Empty;

        public void SetProperty(string name, object value) => _properties[name] = value;

        /// <summary>A property set before; CanEncrypt tells whether an encryption key was given.</summary>
        public object GetProperty(string name)
        {
            if (name == "CanEncrypt")
                return _properties.TryGetValue("EncryptionPublicKey", out object key) && !string.IsNullOrEmpty(key as string);
            return _properties.TryGetValue(name, out object value) ? value : null;
        }

        public void set_ExtraData(string key, string value) => _extraData[key] = value;

        /// <summary>Keeps the ISO data (bytes or XML text) as it is given.</summary>
        public void ImportIso(object data, int mode, object key) => _iso = data;

        /// <summary>The ISO data imported last.</summary>
        public object ExportIso(int mode) => _iso;
    }
}
