namespace Ixnetec.SignPro.Models
{
    /// <summary>Who signs, why, where and how to reach them; kept in the user settings as XML.</summary>
    public class SignatureInfoSettings
    {
        public string SignatoryName { get; set; }

        public string SignatoryReason { get; set; }

        public string SignatoryLocation { get; set; }

        public string SignatoryContact { get; set; }
    }
}
