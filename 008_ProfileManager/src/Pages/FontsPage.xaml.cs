/*
 * A NovaWork page whose constructor only loads the layout defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WAFramework;

namespace ProfileManager.Pages
{
    public partial class FontsPage : NovaWork
    {
        public FontsPage()
        {
            InitializeComponent();
        }
    }
}
