namespace Ixnetec.SignPro.Models
{
    /// <summary>A pen point in PDF space; P is the pressure as a factor from 0 to 1.</summary>
    public class PenPointModel
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float P { get; set; }
    }
}
