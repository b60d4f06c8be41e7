using System.Windows;

namespace Ixnetec.SignPro.Models
{
    /// <summary>A note (text comment) annotation; Point is where it was placed.</summary>
    public class NoteAnnotationModel
    {
        public string Author { get; set; }

        public string Content { get; set; }

        public int PageIndex { get; set; }

        public Rect Rect { get; set; }

        public Point Point { get; set; }
    }
}
