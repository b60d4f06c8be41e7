/*
 * Window code-behind on MahApps' MetroWindow; the constructor only loads XAML content.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace Ixnetec.SignPro.Views.Windows
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
           
        }
    }
}
