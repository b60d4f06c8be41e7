/*
 * Tracks radio button groups by lowercased name, keeping each group's buttons and one shared
 * conflict flag. The manager registers each new group name with the unique name generator as a
 * single owner. When the generator changes that name's conflict state, SetConflictState passes it
 * on to every button of the group. GroupNames keeps each group's first-registered casing, and
 * GroupRegistrationChanged fires after every registration and after any unregistration of a known
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixnetec.SignPro.Helpers.FormFieldNameGeneration
{
	public class RadioButtonGroupNameManager : INameConflictAware
	{
		private readonly IFieldUniqueNameGenerator<Models.Enums.FormFieldType, INameConflictAware> _uniqueNameGenerator;
		private readonly Dictionary<string, (List<INameConflictAware> ProviderList, bool IsConflictPresent)> _groupNamesCountMap = new Dictionary<string, (List<INameConflictAware> ProviderList, bool IsConflictPresent)>();


		public ObservableCollection<string> GroupNames { get; } = new ObservableCollection<string>();

		public RadioButtonGroupNameManager(IFieldUniqueNameGenerator<Models.Enums.FormFieldType, INameConflictAware> uniqueNameGenerator)
		{
			_uniqueNameGenerator = uniqueNameGenerator;
		}

		public event EventHandler GroupRegistrationChanged;

		public string LastUsedGroupName { get; private set; }

		public int GetGroupCount(string groupName)
		{
			if (groupName == null || !_groupNamesCountMap.TryGetValue(groupName.ToLower(), out var value))
			{
				return 0;
			}

			return value.ProviderList.Count;
		}

		public int RegisterGroupName(string groupName, INameConflictAware radioButton)
		{
			// groupName must be non-null. A button that joins an existing group takes that group's
			// stored conflict state.
			if (_groupNamesCountMap.ContainsKey(groupName.ToLower()))
			{
				var value = _groupNamesCountMap[groupName.ToLower()];
				value.ProviderList.Add(radioButton);
				radioButton.SetConflictState(value.IsConflictPresent, groupName);
			}
			else
			{
				// The generator returns false for a name that is already taken, so this value is
				// true exactly when a conflict exists, and it becomes the group's flag.
				var isUnique = !_uniqueNameGenerator.RegisterUniqueName(groupName, this);
				radioButton.SetConflictState(isUnique, groupName);
				_groupNamesCountMap[groupName.ToLower()] = (new List<INameConflictAware> { radioButton }, isUnique);
				GroupNames.Add(groupName);
			}

			LastUsedGroupName = groupName;
			OnGroupRegistrationChanged();

			// Returns the group size after adding; for example, registering buttons under "Yes",
			// "yes" and "YES" returns 1, 2 and 3.
			return _groupNamesCountMap[groupName.ToLower()].ProviderList.Count;
		}

		public void UnregisterGroupName(string groupName, INameConflictAware radioButton)
		{
			if (_groupNamesCountMap.ContainsKey(groupName.ToLower()))
			{
				// With one member left, removal empties the group: the name is released in the
				// generator, removed from GroupNames, and cleared from LastUsedGroupName if it
				// matches.
				if (_groupNamesCountMap[groupName.ToLower()].ProviderList.Count > 1)
				{
					_groupNamesCountMap[groupName.ToLower()].ProviderList.Remove(radioButton);
				}
				else
				{
					_uniqueNameGenerator.UnregisterUniqueName(groupName, this);
					_groupNamesCountMap.Remove(groupName.ToLower());
					var itemToRemove = GroupNames.FirstOrDefault(gn => string.Equals(gn, groupName, StringComparison.CurrentCultureIgnoreCase));
					if (itemToRemove != null)
					{
						GroupNames.Remove(itemToRemove);
					}

					if (string.Equals(LastUsedGroupName, groupName, StringComparison.CurrentCultureIgnoreCase))
					{
						LastUsedGroupName = null;
					}
				}

				OnGroupRegistrationChanged();
			}
		}

		protected virtual void OnGroupRegistrationChanged()
		{
			GroupRegistrationChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <inheritdoc />
		public void SetConflictState(bool isConflictPresent, string name)
		{
			if (_groupNamesCountMap.TryGetValue(name.ToLower(), out var value))
			{
				value.IsConflictPresent = isConflictPresent;
				// The tuple is a value copy, so the updated flag must be written back to the map;
				// the provider list itself is shared by reference.
				_groupNamesCountMap[name.ToLower()] = value;
				foreach (var provider in value.ProviderList)
				{
					provider.SetConflictState(isConflictPresent, name);
				}
			}
		}

		public void Reset()
		{
			_uniqueNameGenerator.Reset();
			GroupNames.Clear();
			_groupNamesCountMap.Clear();
			LastUsedGroupName = null;
		}
	}
}
