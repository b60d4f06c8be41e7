/*
 * Builds a font subset holding only the glyphs needed to draw a given text, using WPF's
 * GlyphTypeface. The font path is turned into an absolute file URI. Each non-control character or
 * surrogate pair is mapped to a code point and looked up in the font's character map, and the
 * collected glyph indices go to ComputeSubset, whose bytes are returned.
 */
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
            // A surrogate pair is joined into one code point and the loop skips its low half.
            // Characters the font has no glyph for are dropped without error.
            for (int i = 0; i < chars.Length; i++)
            {
                if (!char.IsControl(sourceText[i]))
                {
                    int id;
                    if (char.IsHighSurrogate(chars[i]) && i + 1 < chars.Length && char.IsLowSurrogate(chars[i + 1]))
                    {
                        id = char.ConvertToUtf32(chars[i], chars[i + 1]);
                        i++;
                    }
                    else
                    {
                        id = Convert.ToInt32(chars[i]);
                    }
                    ushort glyphId;
                    if (fontTypeface.CharacterToGlyphMap.TryGetValue(id, out glyphId))
                    {
                        glyphs.Add(glyphId);
                    }
                }
            }

            var bytes = fontTypeface.ComputeSubset(glyphs);
            return bytes;
        }
    }
}
