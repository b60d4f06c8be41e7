// Stand-in for NovaPDFComponent's NovaPDFUtils helpers (the driver's component library can't be had): the enums 008 uses.
namespace NovaPDFUtils
{
    public static class NovaUtil
    {
        public enum LocationType
        {
            FOLDER,
            LOCAL
        }

        public enum FontType
        {
            TRUETYPE,
            TYPE1,
            OPENTYPE
        }
    }
}
