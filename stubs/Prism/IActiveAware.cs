// Stands in for Prism 7.1's Prism.IActiveAware.
namespace Prism
{
    /// <summary>
    /// An object with an active flag that something outside it sets.
    /// </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
    }
}
