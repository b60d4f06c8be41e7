using System.Windows;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Models
{
    /// <summary>
    /// A form field. ObjectNumber is the field's PDF object number when it exists in the document,
    /// -1 for a field not added yet. Page is 0-based; Rect is in PDF space.
    /// </summary>
    public class GeneralFormFieldModel
    {
        public GeneralFormFieldModel() : this(-1)
        {
        }

        public GeneralFormFieldModel(int objectNumber)
        {
            ObjectNumber = objectNumber;
        }

        public int ObjectNumber { get; set; }

        public FormFieldType Type { get; set; }

        public string Name { get; set; }

        public string Tag { get; set; }

        public string Value { get; set; }

        public int Page { get; set; }

        public Rect Rect { get; set; }

        public bool Activated { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>A text field that holds a date (its format is in the field's actions).</summary>
        public bool IsDateTimeField { get; set; }

        /// <summary>The field's document metadata, when it has any.</summary>
        public Ixnetec.IDML.Field MetaData { get; set; }
    }
}
