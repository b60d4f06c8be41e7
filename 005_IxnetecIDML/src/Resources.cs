/*
 * Shared names and version numbers for the stored metadata. These are the namespace URI and
 * prefix, the format version that Utility.checkVersion treats as the highest supported, and the
 * XMP property names used by the pen data and other metadata code. All but IDMF_VERSION_S and
 * IDML_MINOR_VERSION are public mutable statics.
 */
namespace Ixnetec.IDML
{
    public static class Resources
    {
        public static string WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";
        /// <summary>
        /// WGSS namespace prefix
        /// </summary>
        public static string WGSS_NAMESPACE_PREFIX = "wgss:";
        /// <summary>
        /// Highest metadata format version accepted; PenData re-encodes migrated strokes with it.
        /// </summary>
        public static uint IDMF_VERSION = 2;
        /// <summary>
        /// Text form of IDMF_VERSION; the two values are kept separately and must agree.
        /// </summary>
        internal const string IDMF_VERSION_S = "2";
        private static double IDML_MINOR_VERSION = 0.1;
        /// <summary>
        /// Computed once at type initialisation as 2 + 0.1 = 2.1. Its two inputs must stay declared
        /// above it, because static fields initialise in textual order and it would otherwise read
        /// them as zero.
        /// </summary>
        public static double IDML_VERSION = IDMF_VERSION + IDML_MINOR_VERSION;

        public static string AUTHORING_TOOL = "AuthoringTool";
        public static string BOOLEAN_GROUP = "BooleanGroup";
        public static string COMPRESSED_PEN_DATA = "CompressedPenData";
        public static string CLIENT_APP = "ClientApp";
        public static string CLIENT_DEVICE = "ClientDevice";
        public static string DOCUMENT_COMPLETION_TIME = "DocumentCompletionTime";
        public static string FIELD_COMPLETION_TIME = "FieldCompletionTime";
        public static string FIELD_DATA = "Data";
        public static string FIELD_ENCRYPTED = "Encrypted";
        public static string FIELD_ID_LIST = "FieldIDList";
        public static string FIELD_KEY_NAME = "KeyName";
        public static string FIELD_LOCATION = "FieldLocation";
        public static string FIELD_NAME = "Name";
        public static string FIELD_REASON = "Reason";
        public static string FIELD_REQUIRED = "Required";
        public static string FIELD_TAG = "FieldTag";
        public static string FIELD_TYPE = "FieldType";
        public static string FIELD_UUID = "FieldUUID";
        public static string INKDOC = "InkDoc";
        public static string PACKET_TYPE = "PacketType";
        public static string PAGE_COMPLETION_ORDER = "PageCompletionOrder";
        public static string PAGE_ID = "PageID";
        public static string PAGE_ID_LIST = "PageIDList";
        public static string PEN_DATA = "PenData";
        public static string SMARTPAD = "SmartPad";
        public static string SMARTPAD_CHARACTERISTICS = "SmartPadCharacteristics";

    }
}
