/*
 * Chooses the monitor that hosts the signing tablet window. A screen passing the IsIxnetecDevice
 * check wins; otherwise, with two or more monitors, a keyword from the TabletScreenSelection
 * setting picks one by position. A single unmatched monitor gives null.
 */
using System.Linq;
using System.Windows.Forms;
using Ixnetec.SignPro.Services.Extensions;

namespace Ixnetec.SignPro.Services.Screens
{
    public class FormsScreenManager : IScreenManager<Screen>
    {
        /// <summary>
        /// Expression-bodied, so the screens are searched again on every read.
        /// </summary>
        public Screen TabletScreen => FindFirstScreen();

        public static Screen SelectScreen(string selection)
        {
            // A keyword outside the six listed falls through to null.
            switch (selection.ToLower())
            {
                case "last":
                    return Screen.AllScreens.Last();

                case "first":
                    return Screen.AllScreens.First();

                case "left":
                    return Screen.AllScreens.OrderBy(s => s.Bounds.Left).First();

                case "right":
                    // Orders by the left edge, so "right" is the screen starting furthest right.
                    return Screen.AllScreens.OrderBy(s => s.Bounds.Left).Last();

                case "top":
                    return Screen.AllScreens.OrderBy(s => s.Bounds.Top).First();

                case "bottom":
                    return Screen.AllScreens.OrderBy(s => s.Bounds.Top).Last();
            }
            return null;
        }

        private static Screen FindFirstScreen()
        {
            var sc = Screen.AllScreens;
            foreach (var item in sc)
            {
                if (item.IsIxnetecDevice())
                    return item;
            }
            if (Screen.AllScreens.Count() > 1) { return SelectScreen(Ixnetec.SignPro.Properties.Settings.Default.TabletScreenSelection); }
            return null;
        }
    }
}
