// Stand-in for WAFramework's preset model (WAFramework, the printer driver's preset-editor framework, can't be had).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace WAFramework
{
    public enum PresetCreator
    {
        SYSTEM,
        Admin,
        User,
        Vendor
    }

    public class PresetMetadata
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A settings object of one component, stored as its XML (XmlSerializer of the concrete type).
    /// References hold the child presets by semantic name; they are not part of the XML but are
    /// stored as links by the WAF service.
    /// </summary>
    public abstract class Preset
    {
        protected Preset()
        {
            Metadata = new PresetMetadata();
            References = new Dictionary<string, ObservableCollection<Preset>>();
        }

        /// <summary>
        /// Copy constructor: a deep copy of every serialised value (references are not copied).
        /// </summary>
        protected Preset(Preset other) : this()
        {
            XmlSerializer serializer = new XmlSerializer(other.GetType());
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, other);
            object copy = serializer.Deserialize(new StringReader(writer.ToString()));
            foreach (var property in GetType().GetProperties())
            {
                if (property.GetSetMethod() != null && property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(this, property.GetValue(copy));
                }
            }
        }

        public Guid Id { get; set; }

        /// <summary>GUID of the component this preset belongs to.</summary>
        [XmlIgnore]
        public abstract Guid Component { get; }

        public bool IsDefault { get; set; }
        public bool IsRoot { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsTemporary { get; set; }
        public PresetCreator Creator { get; set; }
        public PresetMetadata Metadata { get; set; }

        [XmlIgnore]
        public Dictionary<string, ObservableCollection<Preset>> References { get; private set; }

        public void AddReference(string semantic, Preset preset)
        {
            if (!References.ContainsKey(semantic))
            {
                References.Add(semantic, new ObservableCollection<Preset>());
            }
            References[semantic].Add(preset);
        }

        public virtual void Default()
        {
            Metadata = new PresetMetadata { Name = "Default", Description = string.Empty };
        }

        public override string ToString()
        {
            return Metadata.Name;
        }
    }
}
