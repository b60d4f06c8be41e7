namespace Ixnetec.SignPro.Models.Enterprise
{
    /// <summary>Sizes of areas placed without one, and the markers that wrap a text tag in a document.</summary>
    public static class EnterpriseConstants
    {
        public const int DefaultSignatureWidth = 180;
        public const int DefaultSignatureHeight = 60;
        public const int DefaultInitialsWidth = 80;
        public const int DefaultInitialsHeight = 40;

        /// <summary>A text tag reads {{Type=Signature,Name=…}}.</summary>
        public const string TagStart = "{{";
        public const string TagEnd = "}}";
    }
}
