namespace Ixnetec.SignPro.Models.Primitives
{
    /// <summary>Four corners in PDF space, as in a QuadPoints entry: (X1,Y1) … (X4,Y4).</summary>
    public class Quadrilateral
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public double X3 { get; set; }
        public double Y3 { get; set; }
        public double X4 { get; set; }
        public double Y4 { get; set; }
    }
}
