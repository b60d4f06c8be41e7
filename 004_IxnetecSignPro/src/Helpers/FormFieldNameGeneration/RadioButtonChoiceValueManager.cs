/*
 * Tracks radio button candidates and flags those whose choice value collides with another in the
 * same group. Every add or remove regroups the whole list and pushes a true or false conflict
 * state to each member.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixnetec.SignPro.Helpers.FormFieldNameGeneration
{
    public class RadioButtonChoiceValueManager
    {
        public void AddRadioButton(IRadioButtonCandidate radio)
        {
            _radios.Add(radio);
            ReEvaluateConflictState();
        }

        public void RemoveRadioButton(IRadioButtonCandidate radio)
        {
            _radios.Remove(radio);
            ReEvaluateConflictState();
        }

        public void ReEvaluateConflictState()
        {
            // Groups on the exact (group, choice value) pair with case-sensitive string equality.
            // For example, three radios in group A with values x, x and y form (A,x) with two
            // members and (A,y) with one, so only the two x radios are flagged.
            foreach(var groupedRadios in _radios.GroupBy(r => (r.RadioButtonGroup, r.RadioButtonChoiceValue), (groupName, items) => (groupName, items)))
            {
                // A blank group name or blank choice value never counts as a conflict, however
                // many radios share it.
                if (string.IsNullOrWhiteSpace(groupedRadios.groupName.RadioButtonGroup) == false &&
                    string.IsNullOrWhiteSpace(groupedRadios.groupName.RadioButtonChoiceValue) == false &&
                    groupedRadios.items.Count() > 1)
                {
                    foreach (var radio in groupedRadios.items)
                    {
                        radio.SetChoiceValueConflictState(true);
                    }
                }
                else
                {
                    foreach (var radio in groupedRadios.items)
                    {
                        radio.SetChoiceValueConflictState(false);
                    }
                }
            }
        }

        public void Reset()
        {
            _radios.Clear();
        }

        private List<IRadioButtonCandidate> _radios = new List<IRadioButtonCandidate>();
    }
}
