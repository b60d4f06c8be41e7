/*
 * Hands out names built from a per-type template and tracks which owners hold each registered
 * name, compared case-insensitively through ToLower. GetUniqueName only proposes a name that no
 * one currently holds. The caller must then call RegisterUniqueName, or a repeated call returns
 * the same proposal. Registering a name that is already taken marks every existing owner as
 * conflicted, and unregistering down to one owner clears that owner's conflict.
 */
using System;
using System.Collections.Generic;

namespace Ixnetec.SignPro.Helpers.FormFieldNameGeneration
{
	/// <summary>
	/// Generates and registers unique names
	/// </summary>
	/// <typeparam name="T">object type used by the unique name generator for template selection</typeparam>
	/// <typeparam name="TO">interface implemented by objects that request the unique names</typeparam>
	public class UniqueNameGenerator<T, TO> : IFieldUniqueNameGenerator<T, TO>, IUniqueNameChecker<T> where T : Enum where TO : INameConflictAware
	{
		private readonly IUniqueNameTemplateProvider<T> _nameTemplateProvider;

		private readonly Dictionary<T, uint> _suffixIncrements = new Dictionary<T, uint>();
		/// <summary>
		/// Maps each lowercased name to its owners; more than one owner means a conflict.
		/// </summary>
		private readonly Dictionary<string, List<TO>> _currentNames = new Dictionary<string, List<TO>>();

		public UniqueNameGenerator(IUniqueNameTemplateProvider<T> nameTemplateProvider)
		{
			_nameTemplateProvider = nameTemplateProvider;
		}

		public void Reset()
		{
			_suffixIncrements.Clear();
			_currentNames.Clear();
		}

		/// <inheritdoc />
		public string GetUniqueName(T type)
		{
			if (!_suffixIncrements.ContainsKey(type))
			{
				_suffixIncrements[type] = 0;
			}

			var incrementNo = _suffixIncrements[type];

			if (incrementNo <= 100)
				incrementNo = 0;

			var template = _nameTemplateProvider.GetNameTemplate(type);
			var proposal = template;

			// Example: with "Text" and "Text 1" registered and the counter at 0, the loop rejects
			// "Text", tries "Text 1", then returns "Text 2".
			while (!IsUnique(proposal))
			{
				proposal = $"{template} {++incrementNo}";
			}

			return proposal;
		}

		/// <inheritdoc />
		public bool RegisterUniqueName(string name, TO ownerCandidate)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (ownerCandidate == null)
			{
				throw new ArgumentNullException(nameof(ownerCandidate));
			}

			if (!_currentNames.ContainsKey(name.ToLower()))
			{
				_currentNames[name.ToLower()] = new List<TO> { ownerCandidate };
				return true;
			}

			var owners = _currentNames[name.ToLower()];
			// notify current owners of this name that there is at least a conflict
			foreach (var currentOwner in owners)
			{
				// The candidate itself is not notified here; the caller sets its conflict state
				// from the false return.
				currentOwner.SetConflictState(true, name);
			}

			owners.Add(ownerCandidate);

			return false;
		}

		/// <inheritdoc />
		public bool UnregisterUniqueName(string name, TO exOwner)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (exOwner == null)
			{
				throw new ArgumentNullException(nameof(exOwner));
			}

			if (!_currentNames.ContainsKey(name.ToLower()))
			{
				return false;
			}

			var owners = _currentNames[name.ToLower()];
			// Returns true whenever the name was registered, even if exOwner was not among its
			// owners.
			owners.Remove(exOwner);

			// For example, owners X and Y are both conflicted; removing Y leaves X alone and
			// clears its conflict.
			if (owners.Count == 1)
			{
				owners[0].SetConflictState(false, name);
			}
			else if (owners.Count == 0)
			{
				_currentNames.Remove(name.ToLower());
			}

			return true;
		}

		/// <inheritdoc />
		public bool IsUnique(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			return !_currentNames.ContainsKey(name.ToLower());
		}
	}
}
