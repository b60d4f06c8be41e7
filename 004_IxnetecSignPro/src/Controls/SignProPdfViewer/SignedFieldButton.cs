/*
 * A WPF button for a signed field in the PDF viewer, showing a status icon and a popup with the
 * signature's details. When the data context becomes an ISignedFieldInfo, its validity sets the
 * icon type and its signer, time, reason and ID fill string properties for the template to show.
 * Setting Scale derives the icon's size and margin. OnApplyTemplate looks up the "SignInfoPopup"
 * and "OkButton" template parts: clicking the button opens the popup, and the OK button closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public class SignedFieldButton : global::System.Windows.Controls.Button
	{
        public static readonly DependencyProperty SignatoryNameProperty = DependencyProperty.Register(
            nameof(SignatoryName),
            typeof(string),
            typeof(SignedFieldButton),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ReasonForSigningProperty = DependencyProperty.Register(
            nameof(ReasonForSigning),
            typeof(string),
            typeof(SignedFieldButton),
            new PropertyMetadata(null));

        public static readonly DependencyProperty TimeOfSigningProperty = DependencyProperty.Register(
            nameof(TimeOfSigning),
            typeof(string),
            typeof(SignedFieldButton),
            new PropertyMetadata(null));

        public static readonly DependencyProperty DigitalSignatureIdProperty = DependencyProperty.Register(
            nameof(DigitalSignatureId),
            typeof(string),
            typeof(SignedFieldButton),
            new PropertyMetadata(null));

        /// <summary>
        /// The default of 0 gives a zero icon size and margin until a scale is set.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            nameof(Scale),
            typeof(double),
            typeof(SignedFieldButton),
            new PropertyMetadata(0.0, ScalePropertyChangedCallback));

        /// <summary>
        /// Stays Valid until a data context supplies signature info.
        /// </summary>
        public static readonly DependencyProperty IconTypeProperty = DependencyProperty.Register(
            nameof(IconType),
            typeof(IconType),
            typeof(SignedFieldButton),
            new PropertyMetadata(IconType.Valid));

        public static readonly DependencyProperty IconSideSizeProperty = DependencyProperty.Register(
            nameof(IconSideSize),
            typeof(double),
            typeof(SignedFieldButton),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty IconMarginSizeProperty = DependencyProperty.Register(
            nameof(IconMarginSize),
            typeof(Thickness),
            typeof(SignedFieldButton),
            new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// Both part fields stay null until a template providing the named parts is applied.
        /// </summary>
        private Popup _popup;
        private global::System.Windows.Controls.Button _okButton;

        public SignedFieldButton()
        {
            DefaultStyleKey = typeof(SignedFieldButton);
            DataContextChanged += OnDataContextChanged;
            Click += OnClick;
            // Not focusable, so the button does not take keyboard focus.
            Focusable = false;
        }

        public string SignatoryName
        {
            get => (string)GetValue(SignatoryNameProperty);
            set => SetValue(SignatoryNameProperty, value);
        }

        public string ReasonForSigning
        {
            get => (string)GetValue(ReasonForSigningProperty);
            set => SetValue(ReasonForSigningProperty, value);
        }

        public string TimeOfSigning
        {
            get => (string)GetValue(TimeOfSigningProperty);
            set => SetValue(TimeOfSigningProperty, value);
        }

        public string DigitalSignatureId
        {
            get => (string)GetValue(DigitalSignatureIdProperty);
            set => SetValue(DigitalSignatureIdProperty, value);
        }

        /// <summary>
        /// Derives the icon size from the new scale. For example, Scale 1.5 gives IconSideSize 21
        /// and a uniform margin of 4.5.
        /// </summary>
        private static void ScalePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = (SignedFieldButton)sender;
            if (button != null)
            {
                button.IconSideSize = 14 * (double)e.NewValue;
                button.IconMarginSize = new Thickness(3 * (double)e.NewValue);
            }
        }

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public IconType IconType
        {
            get => (IconType)GetValue(IconTypeProperty);
            set => SetValue(IconTypeProperty, value);
        }

        public double IconSideSize
        {
            get => (double)GetValue(IconSideSizeProperty);
            set => SetValue(IconSideSizeProperty, value);
        }

        public Thickness IconMarginSize
        {
            get => (Thickness)GetValue(IconMarginSizeProperty);
            set => SetValue(IconMarginSizeProperty, value);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context that is not an ISignedFieldInfo leaves the previous values untouched.
            if (!(e.NewValue is ISignedFieldInfo info))
            {
                return;
            }

            // An invalid signature shows Corrupt even if it also has updates. A valid one shows
            // Warning when HasUpdates is set, and otherwise Valid.
            if (!info.IsValid)
            {
                IconType = IconType.Corrupt;
            }
            else
            {
                IconType = info.HasUpdates ? IconType.Warning : IconType.Valid;
            }

            SignatoryName = info.SignatoryName;
            // Converts to local time and formats it as month/day/year, then an unpadded 24-hour
            // time, then the offset (for example "+02:00"). The "/" and ":" in this custom format
            // are replaced with the current culture's separators.
            TimeOfSigning = info.SigningTime.ToLocalTime().ToString(@"MM/dd/yyyy H:mm:ss (UTCzzz)");
            ReasonForSigning = info.Reason;
            DigitalSignatureId = info.DigitalId;
        }

        /// <summary>
        /// The first click opens the popup. Further clicks while it is open are only marked
        /// handled, so the popup stays open until OK is pressed.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (!_popup.IsOpen)
            {
                _popup.IsOpen = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes the popup and marks the click handled so it is not processed further along its
        /// route.
        /// </summary>
        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            _popup.IsOpen = false;
            e.Handled = true;
        }

        /// <summary>
        /// While the popup is open, mouse presses inside it are marked handled and go no further.
        /// </summary>
        private void PopupOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_popup.IsOpen)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Detaches handlers from parts found by an earlier template before fetching the new ones,
        /// so reapplying a template does not leave duplicate or stale subscriptions. A part missing
        /// from the template stays null and gets no handler.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_popup != null)
            {
                _popup.MouseDown -= PopupOnMouseDown;
            }

            _popup = (Popup)GetTemplateChild("SignInfoPopup");
            if (_popup != null)
            {
                _popup.MouseDown += PopupOnMouseDown;
            }

            if (_okButton != null)
            {
                _okButton.Click -= OkButtonOnClick;
            }

            _okButton = (global::System.Windows.Controls.Button)GetTemplateChild("OkButton");
            if (_okButton != null)
            {
                _okButton.Click += OkButtonOnClick;
            }
        }
    }
}
