using System;
using System.ComponentModel;

namespace ProfileManager
{
    /// <summary>
    /// How an entry of the import file compares with the server's copy of the same id.
    /// </summary>
    public enum Status
    {
        New,
        Newer,
        Older,
        Unchanged
    }

    public partial class ImportProfilesWindow
    {
        /// <summary>The format of the import file: .nve (versions 5-7) or .nvd (versions 8-9).</summary>
        public enum Version
        {
            Version7,
            Version8
        }
    }

    /// <summary>
    /// One row in the import list. ToBeImported is bound two-way to the row's check box.
    /// </summary>
    public class ImportProfile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool toBeImported;

        public bool ToBeImported
        {
            get { return toBeImported; }
            set
            {
                toBeImported = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToBeImported"));
            }
        }

        public string ProfileName { get; set; }
        private bool isPublic;

        /// <summary>Notifies, because the Public and Private buttons change it while the row is shown.</summary>
        public bool IsPublic
        {
            get { return isPublic; }
            set
            {
                isPublic = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPublic"));
            }
        }
        public bool IsProfile { get; set; }
        public Guid ID { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Data { get; set; }
        public bool IsVendor { get; set; }
        public Status Status { get; set; }
    }
}
