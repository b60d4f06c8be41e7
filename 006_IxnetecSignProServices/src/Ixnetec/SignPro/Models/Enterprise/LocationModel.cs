using Patagames.Pdf;

namespace Ixnetec.SignPro.Models.Enterprise
{
    /// <summary>
    /// Where a field goes: Page is a page tag (a number, a range "a-b", or several joined with ':'),
    /// X and Y the lower-left corner in PDF points, W and H the size.
    /// </summary>
    public class LocationModel
    {
        public LocationModel()
        {
        }

        public LocationModel(LocationModel other)
        {
            Page = other.Page;
            X = other.X;
            Y = other.Y;
            W = other.W;
            H = other.H;
        }

        public string Page { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int W { get; set; }

        public int H { get; set; }

        /// <summary>The location as a PDF rectangle: from (X, Y) to (X + W, Y + H).</summary>
        public FS_RECTF GetRectFromLocation() => new FS_RECTF((float)X, Y + H, X + W, Y);
    }
}
