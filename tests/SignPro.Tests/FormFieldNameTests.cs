/*
 * Exercises form field naming: the unique name generator, the radio button group name manager
 * built on it, and the radio choice value manager. Owner and Radio implement the notification
 * interfaces only to record the conflict state they were last told, so tests read conflicts from
 * them directly. Across the tests, names are matched without regard to case, a group name is held
 * in the generator once for all its buttons, and choice values only clash within one non-blank
 * group.
 */
using System;
using System.Collections.Generic;
using Ixnetec.SignPro.Helpers.FormFieldNameGeneration;
using Ixnetec.SignPro.Models.Enums;
using Xunit;

namespace SignPro.Tests
{
    public class FormFieldNameTests
    {
        private sealed class Owner : INameConflictAware
        {
            /// <summary>
            /// Nullable so a check can tell an owner never notified (null) from one told there is
            /// no conflict (false).
            /// </summary>
            public bool? IsInConflict { get; private set; }

            /// <summary>
            /// Only the flag is kept; the name passed along is ignored.
            /// </summary>
            public void SetConflictState(bool isConflictPresent, string name) => IsInConflict = isConflictPresent;
        }

        private sealed class Radio : IRadioButtonCandidate
        {
            public string RadioButtonGroup { get; set; }

            public string RadioButtonChoiceValue { get; set; }

            public bool IsInConflict { get; private set; }

            public void SetChoiceValueConflictState(bool isConflictPresent) => IsInConflict = isConflictPresent;
        }

        private static UniqueNameGenerator<FormFieldType, INameConflictAware> NewGenerator() =>
            new UniqueNameGenerator<FormFieldType, INameConflictAware>(new LocalizedUniqueNameTemplateProvider());

        [Fact]
        public void NewNamesComeFromTheLocalizedTemplateWithTheNextFreeNumber()
        {
            var generator = NewGenerator();

            string first = generator.GetUniqueName(FormFieldType.DateTime);
            generator.RegisterUniqueName(first, new Owner());
            // Registered in lower case, yet it still takes number 1, so the next name skips to 2.
            generator.RegisterUniqueName("date 1", new Owner());

            // The first name of a type carries no number.
            Assert.Equal("Date", first);
            Assert.Equal("Date 2", generator.GetUniqueName(FormFieldType.DateTime));
        }

        [Fact]
        public void ANameClaimedTwiceIsAConflictUntilOneOwnerLetsGo()
        {
            var generator = NewGenerator();
            var first = new Owner();
            var second = new Owner();

            Assert.True(generator.RegisterUniqueName("Name", first));
            // A case variant of a taken name is refused and flags the owner already holding it.
            Assert.False(generator.RegisterUniqueName("NAME", second));
            Assert.True(first.IsInConflict);

            // Unregistering in any case succeeds and clears the first owner's conflict; an unknown
            // name returns false.
            Assert.True(generator.UnregisterUniqueName("name", second));
            Assert.False(first.IsInConflict);
            Assert.False(generator.UnregisterUniqueName("unknown", second));
        }

        [Fact]
        public void ANullNameIsRefused()
        {
            var generator = NewGenerator();

            // Both registering and checking reject a null name.
            Assert.Throws<ArgumentNullException>(() => generator.RegisterUniqueName(null, new Owner()));
            Assert.Throws<ArgumentNullException>(() => generator.IsUnique(null));
        }

        [Fact]
        public void ARadioGroupHoldsItsNameOnceUntilItsLastButtonLeaves()
        {
            var generator = NewGenerator();
            var groups = new RadioButtonGroupNameManager(generator);
            var first = new Owner();
            var second = new Owner();

            // The returned count is the number of buttons now holding the group; a case variant
            // joins the same group, and GroupNames keeps the first spelling.
            Assert.Equal(1, groups.RegisterGroupName("Group", first));
            Assert.Equal(2, groups.RegisterGroupName("group", second));
            Assert.Equal(new[] { "Group" }, groups.GroupNames);
            Assert.False(generator.IsUnique("GROUP"));

            groups.UnregisterGroupName("Group", first);
            // One button still holds the group, so its name stays taken.
            Assert.False(generator.IsUnique("Group"));
            groups.UnregisterGroupName("Group", second);

            Assert.True(generator.IsUnique("Group"));
            Assert.Empty(groups.GroupNames);
            // With the last button gone, the name is free again and no last used group remains.
            Assert.Null(groups.LastUsedGroupName);
        }

        [Fact]
        public void ARadioGroupNamedLikeAFieldIsInConflictForEveryButton()
        {
            var generator = NewGenerator();
            var groups = new RadioButtonGroupNameManager(generator);
            var field = new Owner();
            var first = new Owner();
            var second = new Owner();
            generator.RegisterUniqueName("Signature", field);

            groups.RegisterGroupName("Signature", first);
            groups.RegisterGroupName("Signature", second);

            // The field and every button of the same-named group are all flagged.
            Assert.True(field.IsInConflict);
            Assert.True(first.IsInConflict);
            Assert.True(second.IsInConflict);

            // Once the field lets go, the group is the only holder, so neither button stays in
            // conflict.
            generator.UnregisterUniqueName("Signature", field);
            Assert.False(first.IsInConflict);
            Assert.False(second.IsInConflict);
        }

        [Fact]
        public void ARepeatedChoiceValueInAGroupIsFlaggedUntilTheRepeatLeaves()
        {
            var choices = new RadioButtonChoiceValueManager();
            var first = new Radio { RadioButtonGroup = "Group", RadioButtonChoiceValue = "Yes" };
            var second = new Radio { RadioButtonGroup = "Group", RadioButtonChoiceValue = "Yes" };
            var other = new Radio { RadioButtonGroup = "Other", RadioButtonChoiceValue = "Yes" };
            choices.AddRadioButton(first);
            choices.AddRadioButton(other);

            // The repeat flags both buttons of its own group, but not the same value in another
            // group.
            choices.AddRadioButton(second);
            Assert.True(first.IsInConflict);
            Assert.True(second.IsInConflict);
            Assert.False(other.IsInConflict);

            choices.RemoveRadioButton(second);
            Assert.False(first.IsInConflict);
        }

        [Fact]
        public void BlankGroupsOrChoiceValuesAreNeverInConflict()
        {
            var choices = new RadioButtonChoiceValueManager();
            var radios = new List<Radio>
            {
                new Radio { RadioButtonGroup = "", RadioButtonChoiceValue = "Yes" },
                new Radio { RadioButtonGroup = "", RadioButtonChoiceValue = "Yes" },
                new Radio { RadioButtonGroup = "Group", RadioButtonChoiceValue = " " },
                new Radio { RadioButtonGroup = "Group", RadioButtonChoiceValue = " " }
            };

            // A blank group name or a whitespace-only choice value never counts as a clash, even
            // when repeated.
            radios.ForEach(choices.AddRadioButton);

            Assert.All(radios, r => Assert.False(r.IsInConflict));
        }
    }
}
