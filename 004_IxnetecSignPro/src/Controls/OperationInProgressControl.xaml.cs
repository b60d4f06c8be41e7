/*
 * Code-behind for a progress user control that only loads its XAML layout when it is constructed.
 */
using System.Windows.Controls;

namespace Ixnetec.SignPro.Controls
{
    /// <summary>
    /// Interaction logic for OperationInProgressControl.xaml
    /// </summary>
    public partial class OperationInProgressControl : UserControl
    {
        #region Constructors

        public OperationInProgressControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
