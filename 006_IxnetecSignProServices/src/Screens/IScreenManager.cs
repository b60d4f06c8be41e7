using System.Windows;

namespace Ixnetec.SignPro.Services.Screens
{
    /// <summary>
    /// Gives access to the tablet screen that was detected, as a value of type T.
    /// </summary>
    public interface IScreenManager<T>
    {
        /// <summary>
        /// The detected tablet screen.
        /// </summary>
        T TabletScreen { get; }
    }
}
