/*
 * A licence code input control whose look follows a ControlState dependency property and the
 * control's enabled flag, and whose browse button loads a code from a text file. Setting
 * ControlState runs a static callback that moves the control to the matching VisualStateManager
 * state. Once the control has loaded, disabling it switches to "Disable", and re-enabling it
 * derives the state again from ControlState. The browse handler reads the chosen file and writes
 * its text, or the fixed text "Invalid code", straight into LicenceCodeTextBlock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using Ixnetec.SignPro.ViewModels.Dialogs;

namespace Ixnetec.SignPro.Controls
{
    /// <summary>
    /// Interaction logic for LicenceCodePickerControl.xaml
    /// </summary>
    public partial class LicenceCodePickerControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Registered with a null default and no change callback, so setting it triggers nothing
        /// inside this control.
        /// </summary>
        public static readonly DependencyProperty LicenceCodeStringProperty =
            DependencyProperty.Register("LicenceCodeString", typeof(string), typeof(LicenceCodePickerControl), new PropertyMetadata(default(string)));

        /// <summary>
        /// Defaults to NoCode, and every change of its effective value goes through
        /// OnControlStatePropertyChangedCallback, which picks the visual state.
        /// </summary>
        public static readonly DependencyProperty ControlStateProperty =
            DependencyProperty.Register("ControlState", typeof(LicenceCodeState), typeof(LicenceCodePickerControl), new PropertyMetadata(LicenceCodeState.NoCode, OnControlStatePropertyChangedCallback));

        #endregion

        #region Constructors

        public LicenceCodePickerControl()
        {
            this.InitializeComponent();
            // The default is already NoCode, so this sets a local value without changing the
            // effective value, and the change callback does not run here.
            this.ControlState = LicenceCodeState.NoCode;
            // The IsEnabledChanged handler is attached only once loading has happened, so enabled
            // changes before that do not switch the visual state.
            this.Loaded += OnLoaded;
        }

        #endregion

        #region Properties

        public string LicenceCodeString
        {
            get => (string) GetValue(LicenceCodeStringProperty);
            set => SetValue(LicenceCodeStringProperty, value);
        }

        /// <summary>
        /// Maps each state to the visual state of the same name, except NoCode, which goes to
        /// "Normal"; any value outside the listed cases falls back to "WrongCode". Passing false
        /// applies each state without transition animations.
        /// </summary>
        private static void OnControlStatePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (LicenceCodePickerControl) d;
            switch ((LicenceCodeState) e.NewValue)
            {
                case LicenceCodeState.NoCode:
                    VisualStateManager.GoToState(control, "Normal", false);
                    break;
                case LicenceCodeState.ValidCode:
                    VisualStateManager.GoToState(control, "ValidCode", false);
                    break;
                case LicenceCodeState.WrongCode:
                    VisualStateManager.GoToState(control, "WrongCode", false);
                    break;
                case LicenceCodeState.SeatFull:
                    VisualStateManager.GoToState(control, "SeatFull", false);
                    break;
                case LicenceCodeState.SeatBlacklist:
                    VisualStateManager.GoToState(control, "SeatBlacklist", false);
                    break;
                case LicenceCodeState.SeatError:
                    VisualStateManager.GoToState(control, "SeatError", false);
                    break;
                case LicenceCodeState.SeatNotFound:
                    VisualStateManager.GoToState(control, "SeatNotFound", false);
                    break;
                default:
                    VisualStateManager.GoToState(control, "WrongCode", false);
                    break;
            }
        }

        public LicenceCodeState ControlState
        {
            get => (LicenceCodeState) GetValue(ControlStateProperty);
            set => SetValue(ControlStateProperty, value);
        }

        #endregion

        #region Event handling

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*",
                RestoreDirectory = true,
                FilterIndex = 1
            };

            bool? result = openFileDialog.ShowDialog();

            // ShowDialog returns false or null when the dialog is cancelled, and nothing is
            // changed then.
            if (result != true)
                return;
            
            try
            {
                if (openFileDialog.FileName == string.Empty)
                    return;
                
                string fileText = File.ReadAllText(openFileDialog.FileName);
                // Contents shorter than 350 or longer than 20000 characters are replaced by
                // "Invalid code"; for example, a 200-character file shows "Invalid code", while a
                // 1000-character file is shown as it is.
                LicenceCodeTextBlock.Text = (fileText.Length < 350) || (fileText.Length > 20000) ? "Invalid code" : fileText;
            }
            catch (Exception ex)
            {
                // Any read failure, such as a missing file or denied access, is shown in a message
                // box and leaves the text block as it was.
                MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
            }


        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.IsEnabledChanged += OnIsEnabledChanged;
        }

        /// <summary>
        /// Disabling always wins with "Disable". On re-enabling, NoCode and ValidCode get their own
        /// states, but all four seat states and WrongCode share the "WrongCode" state here, unlike
        /// in the change callback; an unlisted value throws.
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsEnabled)
            {
                VisualStateManager.GoToState(this, "Disable", false);
                return;
            }

            switch (ControlState)
            {
                case LicenceCodeState.NoCode:
                    VisualStateManager.GoToState(this, "Normal", false);
                    break;
                case LicenceCodeState.ValidCode:
                    VisualStateManager.GoToState(this, "ValidCode", false);
                    break;
                case LicenceCodeState.WrongCode:
                case LicenceCodeState.SeatError:
                case LicenceCodeState.SeatFull:
                case LicenceCodeState.SeatBlacklist:
                case LicenceCodeState.SeatNotFound:
                    VisualStateManager.GoToState(this, "WrongCode", false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
