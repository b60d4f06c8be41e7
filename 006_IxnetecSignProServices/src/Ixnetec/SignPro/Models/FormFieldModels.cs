/*
 * Models for each kind of form field. Each parameterless constructor passes -1 to the numbered
 * one, which hands the object number to GeneralFormFieldModel and then sets Type, so a model
 * always starts with the kind its class stands for.
 */
using System.Collections.Generic;
using System.Windows;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Models
{
    public class SignatureFormFieldModel : GeneralFormFieldModel
    {
        public SignatureFormFieldModel() : this(-1) { }

        public SignatureFormFieldModel(int objectNumber) : base(objectNumber)
        {
            Type = FormFieldType.Signature;
        }
    }

    public class TextFormFieldModel : GeneralFormFieldModel
    {
        public TextFormFieldModel() : this(-1) { }

        public TextFormFieldModel(int objectNumber) : base(objectNumber)
        {
            // Text shares its value with TextField and FreeText, so any of those names compares
            // equal to this Type.
            Type = FormFieldType.Text;
        }

        public bool IsMultiline { get; set; }
    }

    /// <summary>A check box; Value is "true" or "false".</summary>
    public class CheckBoxFormFieldModel : GeneralFormFieldModel
    {
        public CheckBoxFormFieldModel() : this(-1) { }

        public CheckBoxFormFieldModel(int objectNumber) : base(objectNumber)
        {
            // CheckBox and CheckBoxField share value 2, so ToString() gives CheckBoxField, and
            // resource keys are built from that name.
            Type = FormFieldType.CheckBox;
        }
    }

    /// <summary>A text field holding a date in DateTimeFormat (a PDF date format such as dd-mmm-yy).</summary>
    public class DateTimeFormFieldModel : GeneralFormFieldModel
    {
        public DateTimeFormFieldModel() : this(-1) { }

        public DateTimeFormFieldModel(int objectNumber) : base(objectNumber)
        {
            Type = FormFieldType.DateTime;
            // Both are set, so code holding only a GeneralFormFieldModel can still tell that this
            // text field holds a date.
            IsDateTimeField = true;
        }

        public string DateTimeFormat { get; set; }
    }

    public class ComboBoxFormFieldModel : GeneralFormFieldModel
    {
        public ComboBoxFormFieldModel() : this(-1) { }

        public ComboBoxFormFieldModel(int objectNumber) : base(objectNumber)
        {
            // ComboBox shares value 5 with ComboBoxField, so ToString() gives ComboBoxField.
            Type = FormFieldType.ComboBox;
        }
    }

    /// <summary>A radio button group: Value is the chosen button's ChoiceValue, empty for none.</summary>
    public class RadioButtonFormFieldModel : GeneralFormFieldModel
    {
        public RadioButtonFormFieldModel() : this(-1) { }

        public RadioButtonFormFieldModel(int objectNumber) : base(objectNumber)
        {
            Type = FormFieldType.RadioButton;
        }

        /// <summary>
        /// Starts empty rather than null, so buttons can be added straight away.
        /// </summary>
        public List<RadioButton> RadioButtons { get; set; } = new List<RadioButton>();

        /// <summary>One button of the group: its widget's object number (-1 when new), page and rectangle.</summary>
        public class RadioButton
        {
            public RadioButton(int objectNumber)
            {
                ObjectNumber = objectNumber;
            }

            public int ObjectNumber { get; set; }

            public Rect ButtonRect { get; set; }

            public string ChoiceValue { get; set; }

            public int PageIndex { get; set; }

            /// <summary>
            /// Each button's own metadata, apart from the group's inherited MetaData.
            /// </summary>
            public Ixnetec.IDML.Field Metadata { get; set; }
        }
    }
}
