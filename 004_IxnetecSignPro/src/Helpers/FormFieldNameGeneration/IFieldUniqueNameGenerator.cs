namespace Ixnetec.SignPro.Helpers.FormFieldNameGeneration
{
    /// <summary>
    /// Told whether the name it holds is also held by another owner.
    /// </summary>
    public interface INameConflictAware
    {
        void SetConflictState(bool isConflictPresent, string name);
    }

    /// <summary>
    /// Hands out unique names from a template per type, and keeps the names their owners claim.
    /// </summary>
    public interface IFieldUniqueNameGenerator<T, TO>
    {
        void Reset();

        /// <summary>
        /// A name no owner holds yet; it is not claimed until RegisterUniqueName.
        /// </summary>
        string GetUniqueName(T type);

        /// <summary>
        /// False when the name was already held, and then every holder is told of the conflict.
        /// </summary>
        bool RegisterUniqueName(string name, TO ownerCandidate);

        /// <summary>
        /// False when nobody held the name.
        /// </summary>
        bool UnregisterUniqueName(string name, TO exOwner);
    }

    public interface IUniqueNameChecker<T>
    {
        bool IsUnique(string name);
    }

    public interface IUniqueNameTemplateProvider<T>
    {
        string GetNameTemplate(T type);
    }

    /// <summary>
    /// A radio button's group and choice value, checked for duplicates within its group.
    /// </summary>
    public interface IRadioButtonCandidate
    {
        string RadioButtonGroup { get; }

        string RadioButtonChoiceValue { get; }

        void SetChoiceValueConflictState(bool isConflictPresent);
    }
}
