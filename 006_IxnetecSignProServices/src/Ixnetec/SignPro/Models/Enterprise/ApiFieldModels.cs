namespace Ixnetec.SignPro.Models.Enterprise
{
    public class ApiTextFieldModel
    {
        public string Name { get; set; }

        public bool Required { get; set; }

        public LocationModel Location { get; set; }

        public string Value { get; set; }
    }

    public class ApiCheckboxModel
    {
        public string Name { get; set; }

        public bool Required { get; set; }

        public LocationModel Location { get; set; }

        public bool Value { get; set; }
    }

    /// <summary>One radio button; buttons with the same Group form one field, Value marks the chosen one.</summary>
    public class ApiRadioButtonModel
    {
        public string Name { get; set; }

        public string Group { get; set; }

        public LocationModel Location { get; set; }

        public bool Value { get; set; }
    }

    /// <summary>A date field; Value must match Format (a PDF date format such as dd-mmm-yy).</summary>
    public class ApiDateFieldModel
    {
        public string Name { get; set; }

        public bool Required { get; set; }

        public LocationModel Location { get; set; }

        public string Value { get; set; }

        public string Format { get; set; }
    }
}
