/*
 * Shared, mutable palette of nine colors: black first, then eight colors parsed from hex strings
 * when the class is first used. ColorConverter throws on a malformed string, which would fail the
 * type's initialization.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Ixnetec.SignPro.Common
{
	public static class ApplicationColors
	{
		public static List<Color> Colors = new List<Color>
		{
			System.Windows.Media.Colors.Black,
			(Color)ColorConverter.ConvertFromString("#c5216a"),
			(Color)ColorConverter.ConvertFromString("#8bad22"),
			(Color)ColorConverter.ConvertFromString("#183a67"),
			(Color)ColorConverter.ConvertFromString("#1e77b9"),
			(Color)ColorConverter.ConvertFromString("#2cb8f3"),
			(Color)ColorConverter.ConvertFromString("#9f71bc"),
			(Color)ColorConverter.ConvertFromString("#f99c3d"),
			(Color)ColorConverter.ConvertFromString("#ffd573")
		};
	}
}
