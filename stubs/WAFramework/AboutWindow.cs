// Stand-in for WAFramework's About window (WAFramework can't be had): shows the product name; its product key button
// would start the driver's activation client, a sign-in service that isn't rebuilt: it does nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WAFramework
{
    public class AboutWindow : Window
    {
        public static bool IsClientPrinter { get; set; }

        public Button ProductKeyButton { get; private set; }

        public AboutWindow(string productName, ImageSource icon)
        {
            Title = productName;
            Icon = icon;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ProductKeyButton = new Button { Content = "Product key", Margin = new Thickness(10) };
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = productName, FontWeight = FontWeights.Bold });
            panel.Children.Add(ProductKeyButton);
            Content = panel;
        }
    }
}
