using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;

namespace Ixnetec.SignPro.Services.Helpers
{
    class FontHelper
    {
        public static byte[] CreateSubSet(string sourceText, string fontPath)
        {
            UriBuilder uriBuilder = new UriBuilder { Scheme = Uri.UriSchemeFile, Host = "", Path = Path.GetFullPath(fontPath) };
            GlyphTypeface fontTypeface = new GlyphTypeface(new Uri(uriBuilder.Uri.AbsoluteUri));

            var glyphs = new List<ushort>();
            var strBytes = Encoding.Unicode.GetBytes(sourceText);
            var chars = Encoding.Unicode.GetChars(strBytes);
            for (int i = 0; i < chars.Length; i++)
            {
                if (!char.IsControl(sourceText[i]))
                {
                    var id = Convert.ToInt32(chars[i]);
                    var glyphId = fontTypeface.CharacterToGlyphMap[id];
                    glyphs.Add(glyphId);
                }
            }

            var bytes = fontTypeface.ComputeSubset(glyphs);
            return bytes;
        }
    }
}
