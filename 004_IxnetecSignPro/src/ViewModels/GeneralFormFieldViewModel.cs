/*
 * A view model for one form field in the authoring view, or for one button of a radio button
 * field. It copies the model's values into editable properties, and each edit sets HasChanges. On
 * save it either builds a new typed model from the edited values or returns the original. Field
 * names are registered with a shared unique-name generator. Radio buttons register their group
 * names with a group manager and their choice values with a choice value manager. Validation is
 * kept as a set of error flags and reported through INotifyDataErrorInfo, with messages looked up
 * from resources by flag name. The constructor assigns properties through their setters and then
 * resets HasChanges and IsNameChangedByUser.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Ixnetec.SignPro.Helpers.FormFieldNameGeneration;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Contracts;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.AutoMeasurement;

namespace Ixnetec.SignPro.ViewModels
{
	public class GeneralFormFieldViewModel : BindableBase, IFormFieldInfo, IPdfRenderableItemInfo, INotifyDataErrorInfo, INameConflictAware, IRadioButtonCandidate
	{
		/// <summary>
		/// We use a flag enum to define different error types not to duplicate ViewModels even many errors appear in each form field,
		/// because changing the visual appearance or behavior of form fields based on different error states can get complex.
		/// </summary>
		[Flags]
		private enum ErrorType
		{
			/// <summary>
			/// None must stay zero: HasErrors compares the whole set against it, and GetErrors
			/// skips it by hand because HasFlag(None) is true for every value.
			/// </summary>
			None = 0,
			/// <summary>
			/// Each flag is a distinct bit, so several can be active at once, e.g. NameEmpty |
			/// NameNotUnique = 1 | 8 = 9.
			/// </summary>
			NameEmpty = 1 << 0,
			RadioGroupEmpty = 1 << 1,
			LonelyRadioGroup = 1 << 2,
			NameNotUnique = 1 << 3,
			RadioButtonChoiceValueEmpty = 1 << 4,
			RadioButtonChoiceValueNotUnique = 1 << 5
		}

		/// <summary>
		/// Only SetError changes single flags; IsDeleted clears the whole set at once.
		/// </summary>
		private ErrorType _errorType = ErrorType.None;

		private readonly IFieldUniqueNameGenerator<FormFieldType, INameConflictAware> _uniqueNameGenerator;

		/// <summary>
		/// Coordinates radio buttons to be in valid, non lonely, mutually excluseve groups.
		/// </summary>
		private readonly RadioButtonGroupNameManager _radioButtonGroupManager;

		private readonly RadioButtonChoiceValueManager _radioButtonChoiceValueManager;
		/// <summary>
		/// Choice value read from a button of a field that is not yet activated; it is applied only
		/// when Type first changes from null to RadioButton.
		/// </summary>
		private readonly string _detectedChoiceValue;

		/// <summary>
		/// Stays -1 unless the instance was built for one button of a radio button field.
		/// </summary>
		internal int RadioButtonFieldObjectNumber { get; }

		public GeneralFormFieldModel Model { get; }

		public IEnumerable<string> DateFormats => _dateFormats;
		public IEnumerable<string> TextBoxFormats => _textBoxFormats;

		/// <summary>
		/// Index 3, "mm/dd/yyyy", is the default the Type setter assigns to new DateTime fields.
		/// </summary>
		private readonly List<string> _dateFormats = new List<string> {
			//US
			"m/d",
			"m/d/yy",
			"mm/dd/yy",
			"mm/dd/yyyy",
			"mm/yy",
			"d-mmm",
			"d-mmm-yy",
			"dd-mmm-yy",
			"dd-mmmm-yyyy",
			"yy-mm-dd",
			"mmm-yy",
			"mmmm-yy",
			"mmm d, yyyy",
			"mmmm d, yyyy"
		};

		/// <summary>
		/// Order matters: the first entry means single line and the last means multiline, and the
		/// code selects them by position.
		/// </summary>
		private readonly List<string> _textBoxFormats = new List<string> {
			Properties.Resources.TextBoxSingleLineFormat, 
			Properties.Resources.TextBoxMultilineFormat
		};

		#region some properties

		/// <summary>
		/// A radioButtonIndex of -1 or less means the whole field; any other value selects one
		/// button and takes its rect, object number and page.
		/// </summary>
		public GeneralFormFieldViewModel(GeneralFormFieldModel model,
										  IFieldUniqueNameGenerator<FormFieldType, INameConflictAware> uniqueNameGenerator,
										  RadioButtonGroupNameManager radioButtonGroupManager,
										  RadioButtonChoiceValueManager radioButtonChoiceValueManager,
										  int radioButtonIndex = -1)
		{
			_uniqueNameGenerator = uniqueNameGenerator;
			_radioButtonGroupManager = radioButtonGroupManager;
			_radioButtonChoiceValueManager = radioButtonChoiceValueManager;
			RadioButtonFieldObjectNumber = -1;
			Model = model;
			PageIndex = model.Page;
			// Writing the backing field skips the Type setter, so no tracking event, registration
			// or name generation happens during construction.
			this._type = (FormFieldType?) model.Type;
			if (Model is RadioButtonFormFieldModel radioButtonField && radioButtonIndex > -1)
			{
				RadioButtonFormFieldModel.RadioButton activeRadioButton = radioButtonField.RadioButtons[radioButtonIndex];
				Rect = activeRadioButton.ButtonRect;
				RadioButtonFieldObjectNumber = activeRadioButton.ObjectNumber;
				PageIndex = activeRadioButton.PageIndex;

				if (Model.Activated)
				{
					// The handler is subscribed before RadioButtonGroup is assigned, so if that
					// registration raises GroupRegistrationChanged, this instance receives it.
					_radioButtonGroupManager.GroupRegistrationChanged += OnGroupRegistrationChanged;
					RadioButtonChoiceValue = activeRadioButton.ChoiceValue;
					// A button without the document metadata is in the group that the PDF names.
					RadioButtonGroup = activeRadioButton.Metadata?.booleanGroup ?? Model.Name;
				}
				else
				{
					_detectedChoiceValue = activeRadioButton.ChoiceValue;
				}
			}
			else
			{
				Rect = Model.Rect;
				// This goes through the Name setter, so the name is registered with the generator
				// and checked for emptiness and uniqueness unless Type is RadioButton.
				Name = Model.MetaData?.tag ?? Model.Name;
			}
			if (Model is DateTimeFormFieldModel dateTimeModel)
			{
				DateFormat = dateTimeModel.DateTimeFormat;
			}
			if (Model is TextFormFieldModel textBoxModel)
			{
				// IsMultiline true selects the last format (multiline); false selects the first
				// (single line).
				TextBoxFormat = textBoxModel.IsMultiline ? TextBoxFormats.Last() : TextBoxFormats.First();
			}
			IsRequired = Model.IsRequired;
			IsDateTimeField = Model.IsDateTimeField;
			// The setters above set HasChanges and IsNameChangedByUser, so both are reset so a
			// freshly loaded field counts as unedited.
			HasChanges = false;
			IsNameChangedByUser = false;
		}

		/// <summary>
		/// Get form field model to return to front for saving of XDFDocument
		/// </summary>
		public GeneralFormFieldModel GetModelForSaving()
		{
			// Without edits or without a type, the original Model is returned. Otherwise a new
			// model of the current type keeps the original ObjectNumber and takes the edited
			// values.
			if (HasChanges && Type.HasValue)
			{
				switch (Type.Value)
				{
					case FormFieldType.Signature:
						{
							return new SignatureFormFieldModel(Model.ObjectNumber)
							{
								IsRequired = IsRequired,
								Tag = Name,
								Page = PageIndex,
								Rect = Rect,
								Activated = true,
								Name = Model.ObjectNumber > 0 ? Model.Name : Name // existent fields have names we cannot change
							};
						}
					case FormFieldType.TextField:
						{
							return new TextFormFieldModel(Model.ObjectNumber)
							{
								IsRequired = IsRequired,
								Tag = Name,
								Page = PageIndex,
								Rect = Rect,
								Activated = true,
								Name = Model.ObjectNumber > 0 ? Model.Name : Name, // existent fields have names we cannot change
								IsMultiline = TextBoxFormat != TextBoxFormats.First()
							};
						}
					case FormFieldType.CheckBox:
						{
							return new CheckBoxFormFieldModel(Model.ObjectNumber)
							{
								IsRequired = IsRequired,
								Tag = Name,
								Page = PageIndex,
								Rect = Rect,
								Activated = true,
								Name = Model.ObjectNumber > 0 ? Model.Name : Name // existent fields have names we cannot change
							};
						}
					case FormFieldType.DateTime:
						{
							return new DateTimeFormFieldModel(Model.ObjectNumber)
							{
								IsRequired = IsRequired,
								Tag = Name,
								Page = PageIndex,
								Rect = Rect,
								DateTimeFormat = DateFormat,
								Activated = true,
								Name = Model.ObjectNumber > 0 ? Model.Name : Name // existent fields have names we cannot change
							};
						}
					case FormFieldType.RadioButton:
						{
							return new RadioButtonFormFieldModel(Model.ObjectNumber)
							{
								IsRequired = IsRequired,
								Tag = Name,
								Page = PageIndex,
								Rect = Rect,
								Activated = true,
								Name = Model.ObjectNumber > 0 ? Model.Name : Name // existent fields have names we cannot change
							};
						}
					case FormFieldType.ComboBox:
						{
							return new ComboBoxFormFieldModel(Model.ObjectNumber)
							{
								IsRequired = IsRequired,
								Tag = Name,
								Page = PageIndex,
								Rect = Rect,
								Activated = true,
								Name = Model.ObjectNumber > 0 ? Model.Name : Name // existent fields have names we cannot change
							};
						}
				}
				// Reached only when Type holds a value that has no case above.
				throw new InvalidOperationException();
			}
			return Model;
		}

		public int PageIndex { get; }

		/// <summary>
		/// Example: a new field typed TextField and named "Text1" is activated; a new radio button
		/// with an empty group is not. The HasChanges setter raises the change notification for
		/// this property.
		/// </summary>
		public bool IsActivated =>
			Model.Activated || // either existent field
			(Type.HasValue && // or has type
			 (Type.Value == FormFieldType.RadioButton
				 ? !string.IsNullOrWhiteSpace(RadioButtonGroup) // and a radio button has a group
				 : !string.IsNullOrWhiteSpace(Name))); // or any other field has a name

		#endregion some properties

		#region IFormFieldInfo

		private Rect _rect;
		public Rect Rect
		{
			get => _rect;
			set
			{
				// HasChanges is set even when the value did not change.
				SetProperty(ref _rect, value);
				HasChanges = true;
			}
		}
		
		private bool _isRequired;
		public bool IsRequired
		{
			get => _isRequired;
			set
			{
				SetProperty(ref _isRequired, value);
				HasChanges = true;
			}
		}

		private bool _isDateTimeField;
		public bool IsDateTimeField
		{
			get => _isDateTimeField;
			set
			{
				SetProperty(ref _isDateTimeField, value);
			}
		}

		private string _name;

		/// <summary>
		/// Order matters: the old name is unregistered, the new one registered, and only then
		/// stored. For radio buttons the name checks are skipped because the group takes that role.
		/// Every assignment marks IsNameChangedByUser, internal ones included, so internal callers
		/// reset it afterwards.
		/// </summary>
		public string Name
		{
			get => _name;
			set
			{
				if (value == _name)
					return;
				if (!string.IsNullOrWhiteSpace(_name))
				{
					// Remove(suspend) the current name from registration
					_uniqueNameGenerator.UnregisterUniqueName(_name, this);
				}
				if (Type != FormFieldType.RadioButton)
				{
					var sameValArray = string.IsNullOrWhiteSpace(value);
					SetError(ErrorType.NameEmpty, sameValArray);
					// A false return means the name is already held by another field, and
					// NameNotUnique is set. For example, renaming to a name another field has
					// registered flags both fields' editors.
					var sameVal = _uniqueNameGenerator.RegisterUniqueName(value, this);
					SetError(ErrorType.NameNotUnique, !sameVal);
					OnErrorsChanged(nameof(Name));
				}

				SetProperty(ref _name, value); // Set the actual name
				IsNameChangedByUser = true;
				HasChanges = true;
			}
		}

		private FormFieldType? _type;
		private string _dateFormat;
		private string _textBoxFormat;

		/// <summary>
		/// Comparison happens after SetProperty; assigning the same type returns early with no
		/// tracking event and no HasChanges.
		/// </summary>
		public FormFieldType? Type
		{
			get => _type;
			set
			{
				var oldType = _type; // Backup the old type to make comparisons
				SetProperty(ref _type, value);
				if (oldType == value) return;
				Client.TrackEvent("FormFieldCreated", "AuthoringView", value.ToString());
				if(value == FormFieldType.RadioButton)
				{
					_radioButtonChoiceValueManager.AddRadioButton(this);
					_radioButtonGroupManager.GroupRegistrationChanged += OnGroupRegistrationChanged;
					// _type is already RadioButton here, so the Name setter only unregisters the
					// old name. NameEmpty left over from the previous type is cleared next.
					Name = string.Empty;
					SetError(ErrorType.NameEmpty, false);
					OnErrorsChanged(nameof(Name));
					if (string.IsNullOrWhiteSpace(RadioButtonGroup))
					{
						// The original model's name is reused as the group only on the first
						// typing of a field that was a radio button in the PDF; otherwise the
						// default name from resources is used.
						if(oldType == null && Model.Type == FormFieldType.RadioButton
							&& !string.IsNullOrWhiteSpace(Model.Name))
						{
							RadioButtonGroup = Model.Name;
						}
						else
						{
							RadioButtonGroup = Properties.Resources.FormFieldDefaultNameForRadioButton;
						}
					}
					if (string.IsNullOrWhiteSpace(RadioButtonChoiceValue))
					{
						if (oldType == null && Model.Type == FormFieldType.RadioButton 
							&& !string.IsNullOrWhiteSpace(_detectedChoiceValue))
						{
							RadioButtonChoiceValue = _detectedChoiceValue;
						}
						else
						{
							// An empty value sets RadioButtonChoiceValueEmpty, because Type is
							// already RadioButton.
							RadioButtonChoiceValue = string.Empty;
						}
					}
				}
				else // previous type's change
				{
					if (oldType == FormFieldType.RadioButton)
					{
						// Unregister radio button candidate
						_radioButtonChoiceValueManager.RemoveRadioButton(this);
						_radioButtonGroupManager.GroupRegistrationChanged -= OnGroupRegistrationChanged;
						// Clearing the group sets RadioGroupEmpty in its setter, so that flag is
						// cleared just after.
						RadioButtonGroup = string.Empty;
						SetError(ErrorType.LonelyRadioGroup, false);
						SetError(ErrorType.RadioButtonChoiceValueEmpty, false);
						SetError(ErrorType.RadioGroupEmpty, false);
						OnErrorsChanged(nameof(RadioButtonGroup));
						OnErrorsChanged(nameof(RadioButtonChoiceValue));
					}
					// A name is generated only if it is empty or was not typed by the user.
					// Example: an auto-named CheckBox switched to TextField gets a new generated
					// name, but a name the user typed is kept. A null type generates nothing.
					if (string.IsNullOrWhiteSpace(Name) || !IsNameChangedByUser)
					{
						if (value.HasValue)
						{
							// Switching back to the model's own type restores its original name.
							if (value == Model.Type && !string.IsNullOrWhiteSpace(Model.Name))
							{
								Name = Model.Name;
							}
							else
							{
								// Would return a unique field name to the type being used everywhere
								string uniqueName = _uniqueNameGenerator.GetUniqueName(value.Value);
								Name = uniqueName;
							}
							// The Name assignment above set this flag; it is reset so the next
							// type change can replace the name again.
							IsNameChangedByUser = false;
						}
					}
					if (value == FormFieldType.DateTime && string.IsNullOrWhiteSpace(DateFormat))
						DateFormat = _dateFormats[3];
					if (value == FormFieldType.TextField && string.IsNullOrWhiteSpace(TextBoxFormat))
						TextBoxFormat = _textBoxFormats[1]; // Multiline as default
				}
				HasChanges = true;
			}
		}

		private bool _isPopupOpened;

		public bool IsPopupOpened
		{
			get => _isPopupOpened;
			set
			{
				SetProperty(ref _isPopupOpened, value);
			}
		}

		/// <summary>
		/// Compares against the type loaded from the model, not against the previous edited type.
		/// </summary>
		public bool IsTypeChanged => Model.Type != Type;

		public string DateFormat
		{
			get => _dateFormat;
			set
			{
				SetProperty(ref _dateFormat, value);
				HasChanges = true;
			}
		}

		public string TextBoxFormat
		{
			get => _textBoxFormat;
			set
			{
				SetProperty(ref _textBoxFormat, value);
				HasChanges = true;
			}
		}

		#endregion IFormFieldInfo

		#region Radio button groups' and choice values' listing/validation/conflict evaluation

		/// <summary>
		/// Collection owned by the group manager and shared by every view model that uses the
		/// manager.
		/// </summary>
		public ObservableCollection<string> Groups => _radioButtonGroupManager.GroupNames;

		private string _radioButtonGroup;

		/// <summary>
		/// The old group is unregistered before the new one is stored and registered. Choice
		/// conflicts are re-evaluated after the value is stored. An empty group sets
		/// RadioGroupEmpty, clears NameNotUnique and registers nothing.
		/// </summary>
		public string RadioButtonGroup
		{
			get => _radioButtonGroup;
			set
			{
				if (value == _radioButtonGroup) return;
				PreviousRadioButtonGroup = _radioButtonGroup;
				if (!string.IsNullOrWhiteSpace(_radioButtonGroup))
				{
					_radioButtonGroupManager.UnregisterGroupName(_radioButtonGroup, this);
				}
				if (!string.IsNullOrWhiteSpace(value))
				{
					SetProperty(ref _radioButtonGroup, value);
					_radioButtonChoiceValueManager.ReEvaluateConflictState();
					SetError(ErrorType.RadioGroupEmpty, false);
					_radioButtonGroupManager.RegisterGroupName(value, this);
				}
				else
				{
					SetError(ErrorType.RadioGroupEmpty, true);
					SetError(ErrorType.NameNotUnique, false);
					SetProperty(ref _radioButtonGroup, value);
					_radioButtonChoiceValueManager.ReEvaluateConflictState();
				}
				OnErrorsChanged(nameof(RadioButtonGroup));
				HasChanges = true;
			}
		}

		public string PreviousRadioButtonGroup { get; set; }

		private DelegateCommand _deleteCommand;
		private string _radioButtonChoiceValue;

		/// <summary>
		/// Created lazily on first access; the command only sets IsDeleted, which does the
		/// unregistering.
		/// </summary>
		public DelegateCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand(() =>
		{
			IsDeleted = true;
		}));

		/// <summary>
		/// Sets or clears only the uniqueness flag; the empty-value flag is handled in the
		/// RadioButtonChoiceValue setter.
		/// </summary>
		public void SetChoiceValueConflictState(bool isConflicted)
		{
			SetError(ErrorType.RadioButtonChoiceValueNotUnique, isConflicted);
			OnErrorsChanged(nameof(RadioButtonChoiceValue));
		}

		public string RadioButtonChoiceValue
		{
			get => _radioButtonChoiceValue;
			set
			{
				// The empty check applies only while Type is RadioButton, so clearing the value
				// for other types leaves no error.
				SetError(ErrorType.RadioButtonChoiceValueEmpty, string.IsNullOrWhiteSpace(value) && Type == FormFieldType.RadioButton);
				OnErrorsChanged(nameof(RadioButtonChoiceValue));
				SetProperty(ref _radioButtonChoiceValue, value);
				// Re-evaluation runs after the new value is stored.
				_radioButtonChoiceValueManager.ReEvaluateConflictState();
				HasChanges = true;
			}
		}

		private bool _hasChanges;

		/// <summary>
		/// The private setter raises a change for IsActivated only, because IsActivated depends on
		/// the values whose setters change this flag.
		/// </summary>
		public bool HasChanges
		{
			get => _hasChanges;
			private set
			{
				_hasChanges = value;
				RaisePropertyChanged(nameof(IsActivated));
			}
		}

		private bool _isDeleted = false;

		public bool IsDeleted
		{
			get => _isDeleted;
			set
			{
				// Setting false only stores the value; nothing is registered again.
				SetProperty(ref _isDeleted, value);
				if (value)
				{
					// Unregister all type and field dependent names
					Name = string.Empty;
					RadioButtonGroup = string.Empty;
					if(Type == FormFieldType.RadioButton)
						_radioButtonGroupManager.GroupRegistrationChanged -= OnGroupRegistrationChanged;
					_errorType = ErrorType.None;
					// please call this last; since we evaluate property states above
					// automatically in an execution order that triggers an error
				}
			}
		}

		public bool IsNameChangedByUser { get; private set; }

		/// <summary>
		/// A count of 1 means this button is alone in its group. Example: two buttons share a group
		/// with count 2, so no error; after one leaves, the remaining button is flagged as lonely.
		/// </summary>
		private void OnGroupRegistrationChanged(object sender, EventArgs e)
		{
			int groupCount = _radioButtonGroupManager.GetGroupCount(RadioButtonGroup);
			SetError(ErrorType.LonelyRadioGroup, groupCount == 1);
			OnErrorsChanged(nameof(RadioButtonGroup));
		}

		/// <summary>
		/// Only changes the flag set; callers must raise OnErrorsChanged for the affected property.
		/// </summary>
		private void SetError(ErrorType error, bool isActive)
		{
			if (isActive)
				this._errorType |= error;
			else
				this._errorType &= ~error;
		}

		/// <summary>
		/// Returns null when there are no errors at all or none for the property. Otherwise the
		/// messages are joined one per line with a "- " prefix. The resource key is the flag name
		/// plus "ErrorMessage", e.g. "NameEmptyErrorMessage". A null property name returns every
		/// active flag.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if (!HasErrors) return null;

			var sb = new StringBuilder();
			switch (propertyName)
			{
				case nameof(Name):
					if (_errorType.HasFlag(ErrorType.NameEmpty))
					{
						var msg = Properties.Resources.ResourceManager.GetString($"{ErrorType.NameEmpty}ErrorMessage");
						if (!string.IsNullOrWhiteSpace(msg))
							sb.AppendLine("- " + msg);
					}
					if (_errorType.HasFlag(ErrorType.NameNotUnique))
					{
						var msg = Properties.Resources.ResourceManager.GetString($"{ErrorType.NameNotUnique}ErrorMessage");
						if (!string.IsNullOrWhiteSpace(msg))
							sb.AppendLine("- " + msg);
					}
					break;
				case nameof(RadioButtonChoiceValue):
					if (_errorType.HasFlag(ErrorType.RadioButtonChoiceValueEmpty))
					{
						var msg = Properties.Resources.ResourceManager.GetString($"{ErrorType.RadioButtonChoiceValueEmpty}ErrorMessage");
						if (!string.IsNullOrWhiteSpace(msg))
							sb.AppendLine("- " + msg);
					}
					if (_errorType.HasFlag(ErrorType.RadioButtonChoiceValueNotUnique))
					{
						var msg = Properties.Resources.ResourceManager.GetString($"{ErrorType.RadioButtonChoiceValueNotUnique}ErrorMessage");
						if (!string.IsNullOrWhiteSpace(msg))
							sb.AppendLine("- " + msg);
					}
					break;
				case nameof(RadioButtonGroup):
					if (_errorType.HasFlag(ErrorType.LonelyRadioGroup))
					{
						var msg = Properties.Resources.ResourceManager.GetString($"{ErrorType.LonelyRadioGroup}ErrorMessage");
						if (!string.IsNullOrWhiteSpace(msg))
							sb.AppendLine("- " + msg);
					}
					if (_errorType.HasFlag(ErrorType.RadioGroupEmpty))
					{
						var msg = Properties.Resources.ResourceManager.GetString($"{ErrorType.RadioGroupEmpty}ErrorMessage");
						if (!string.IsNullOrWhiteSpace(msg))
							sb.AppendLine("- " + msg);
					}
					break;
				case null:
					foreach (var error in Enum.GetValues(typeof(ErrorType)).Cast<ErrorType>())
					{
						if (_errorType.HasFlag(error) && error != ErrorType.None)
						{
							var msg = Properties.Resources.ResourceManager.GetString($"{error}ErrorMessage");
							if (!string.IsNullOrWhiteSpace(msg))
								sb.AppendLine("- " + msg);
						}
					}
					break;
				default:
					return null;
			}
			// Removes the trailing newline of the last line. If no message text was found, the
			// builder is empty and null is returned.
			if (sb.Length > Environment.NewLine.Length)
			{
				sb.Remove(sb.Length - Environment.NewLine.Length, Environment.NewLine.Length);
				return sb.ToString();
			}
			return null;
		}

		/// <summary>
		/// True for any flag, whichever property it belongs to.
		/// </summary>
		public bool HasErrors => _errorType != ErrorType.None;

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		protected virtual void OnErrorsChanged([CallerMemberName] string name = null)
		{
			// HasErrors is announced before ErrorsChanged is raised.
			RaisePropertyChanged(nameof(HasErrors));
			var ev = new DataErrorsChangedEventArgs(name);
			ErrorsChanged?.Invoke(this, ev);
		}

		/// <summary>
		/// A null or empty name leaves NameNotUnique unchanged, but errors are still re-announced
		/// for both Name and RadioButtonGroup.
		/// </summary>
		public void SetConflictState(bool isConflictPresent, string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				// Set the conflict state for the non-radio button candidate
				SetError(ErrorType.NameNotUnique, isConflictPresent);
			}
			OnErrorsChanged(nameof(RadioButtonGroup));
			// since it affects both
			OnErrorsChanged(nameof(Name));
		}

		#endregion RadioButton
	}
}
