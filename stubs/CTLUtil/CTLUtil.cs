// Stand-in for CTLUtil, the driver's reader of content-tree (.ctl) files (can't be had): a .ctl file
// here is the XmlSerializer form of RootNode. The licence feature codes are the driver's data and
// are not known here: the table is empty, so no licence line hides a node.
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace CTLUtil
{
    public class ContentType
    {
        public ContentType()
        {
            ContentNode = new Collection<ContentType>();
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool Hidden { get; set; }

        [XmlAttribute]
        public int Feature { get; set; }

        public Collection<ContentType> ContentNode { get; set; }
    }

    public class RootNode
    {
        public RootNode()
        {
            ContentNode = new Collection<ContentType>();
        }

        public Collection<ContentType> ContentNode { get; set; }
    }

    public static class FileOperations
    {
        public static object Import(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return new XmlSerializer(typeof(RootNode)).Deserialize(stream);
            }
        }
    }

    public class FeaturesCodes
    {
        public Hashtable featuresCodes = new Hashtable();
    }
}
