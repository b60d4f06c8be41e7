using System.ComponentModel;
using System.Diagnostics;

namespace Microsoft.Tools.WindowsInstallerXml.UX
{
    /// <summary>
    /// Base class for view model objects that implement the
    /// INotifyPropertyChanged interface.
    /// </summary>
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Registers for the OnPropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Looks up the public property with the specified name. Calls to this method are compiled only in a Debug build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // The indexer returns null rather than throwing for an unknown name, so this lookup
            // only gives a debugger a place to inspect a mistyped name.
            _ = TypeDescriptor.GetProperties(this)[propertyName];
        }

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">PropertyName</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new(propertyName);
                handler(this, e);
            }
        }
    }
}
