// Stand-in for Modern UI for WPF's AppearanceManager (the package isn't served): the accent colour,
// published as the application resource "AccentColor" and brush "Accent".
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    public class AppearanceManager
    {
        private static readonly AppearanceManager current = new AppearanceManager();

        public static AppearanceManager Current
        {
            get { return current; }
        }

        public Color AccentColor
        {
            get { return Application.Current.Resources["AccentColor"] is Color color ? color : SystemColors.HighlightColor; }
            set
            {
                Application.Current.Resources["AccentColor"] = value;
                Application.Current.Resources["Accent"] = new SolidColorBrush(value);
            }
        }
    }
}
