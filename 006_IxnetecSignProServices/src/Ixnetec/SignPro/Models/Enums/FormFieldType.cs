namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>
    /// The kind of a form field. The callers name some kinds in more than one way (Text, TextField,
    /// FreeText); those names share one value. ToString() gives the first name of each line, which
    /// the resource keys (FormFieldDefaultNameFor…, FormFieldType…) are built from: within a value,
    /// the names are declared in the order that makes the runtime's name lookup land on it.
    /// </summary>
    public enum FormFieldType
    {
        Signature = 0, SignatureField = 0,
        Text = 1, TextField = 1, FreeText = 1,
        CheckBoxField = 2, CheckBox = 2,
        RadioButton = 3,
        DateTime = 4,
        ComboBoxField = 5, ComboBox = 5,
        ListBoxField = 6, ListBox = 6,
        PushButton = 7
    }
}
