// Part of the WAF service replacement (the printer driver's profile database service can't be had):
// one database file, an XML document of presets, links, users, printers' active profiles, the
// admin password and the licence data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace ServiceClient.WAFService
{
    [DataContract]
    public class PrinterProfile
    {
        [DataMember] public string Printer { get; set; }
        [DataMember] public string Profile { get; set; }
    }

    [DataContract]
    public class WafStore
    {
        [DataMember] public string DBVersion { get; set; }
        [DataMember] public string AdminPassword { get; set; }
        [DataMember] public List<Preset> Presets { get; set; }
        [DataMember] public List<Link> Links { get; set; }
        [DataMember] public List<User> Users { get; set; }
        [DataMember] public List<PrinterProfile> Printers { get; set; }
        [DataMember] public Licences Licences { get; set; }

        /// <summary>A new database: version 2 (SHA-1 password hashes), no admin password (the hash of
        /// the empty string), no licence data.</summary>
        public static WafStore Create()
        {
            StringBuilder emptyHash = new StringBuilder();
            using (SHA1 sha1 = SHA1.Create())
            {
                foreach (byte b in sha1.ComputeHash(new byte[0]))
                {
                    emptyHash.Append(b.ToString("x2"));
                }
            }
            return new WafStore
            {
                DBVersion = "2",
                AdminPassword = emptyHash.ToString(),
                Presets = new List<Preset>(),
                Links = new List<Link>(),
                Users = new List<User>(),
                Printers = new List<PrinterProfile>()
            };
        }

        public static WafStore Load(string path)
        {
            if (!File.Exists(path))
            {
                return Create();
            }
            using (FileStream stream = File.OpenRead(path))
            {
                return (WafStore)new DataContractSerializer(typeof(WafStore)).ReadObject(stream);
            }
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            string temporary = path + ".tmp";
            using (FileStream stream = File.Create(temporary))
            {
                new DataContractSerializer(typeof(WafStore)).WriteObject(stream, this);
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temporary, path);
        }
    }
}
