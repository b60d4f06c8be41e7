namespace Ixnetec.SignPro.Models
{
    /// <summary>An ink width offered in the settings, with its display name.</summary>
    public class SignInkWidthModel
    {
        public SignInkWidthModel(string name, double width)
        {
            Name = name;
            Width = width;
        }

        public string Name { get; }

        public double Width { get; }
    }
}
