using System.Windows;

namespace Ixnetec.SignPro.Models
{
    /// <summary>A signed signature field; Time is the signing time as a PDF date string.</summary>
    public class SignedFieldModel
    {
        public string FieldName { get; set; }

        /// <summary>The signatory's name.</summary>
        public string Name { get; set; }

        public string Reason { get; set; }

        public string Contact { get; set; }

        public string Location { get; set; }

        /// <summary>Who issued the signing certificate.</summary>
        public string DigitalId { get; set; }

        public string Time { get; set; }

        public int Page { get; set; }

        public int Revision { get; set; }

        public Rect Rect { get; set; }

        public bool IsValid { get; set; }

        /// <summary>The document was changed after this signature.</summary>
        public bool HasUpdates { get; set; }
    }
}
