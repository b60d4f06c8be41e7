/*
 * Wraps one library document model for display. It derives the title, extension and lowercase
 * search text from the file name once, in the constructor. Path, LastModified and ThumbnailPath
 * read through to the shared model. Update changes that model and notifies the bound properties.
 * Deletion is passed on as an event that carries the file path.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Unity;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Models;

namespace Ixnetec.SignPro.ViewModels.PageComponents.MainPage
{
    public class LibraryItemViewModel : INotifyPropertyChanged
    {
        #region Private Properties
        private readonly LibraryItemModel _model;
        private ICommand _deleteCommand;
        #endregion
        #region Public Properties
        public string Path => _model.Path;
        public DateTime LastModified => _model.LastModified;
        public string Title { get; set; }
        public string FileExtension { get; set; }
        public string ThumbnailPath => _model.ThumbnailPath;
        public LibraryItemModel Model => _model;
        public string SearchValue { get; }

        /// <summary>
        /// Marked for Unity property injection, and also resolved by hand in the constructor from
        /// the running PrismApplication container. Outside such an application it stays null.
        /// </summary>
        [Unity.Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public ICommand DeleteCommand
        {
            get
            {
                // The command is created lazily on first access and then reused.
                return _deleteCommand ?? (_deleteCommand = new DelegateCommand(DeleteFile));
            }
        }
        #endregion

        /// <summary>
        /// Splits the file name at its last dot. "report.final.pdf" gives Title "report.final" and
        /// extension "pdf", while "notes" gives Title "notes" and an empty extension. SearchValue
        /// is fixed here and does not follow later changes to Title.
        /// </summary>
        public LibraryItemViewModel(LibraryItemModel model)
        {
            _model = model;
            var fileName = System.IO.Path.GetFileName(model.Path);
            var separatorIndex = fileName.LastIndexOf('.');
            Title = separatorIndex < 0 ? fileName : fileName.Substring(0, separatorIndex);
            FileExtension = separatorIndex < 0 ? string.Empty : fileName.Substring(separatorIndex + 1);
            SearchValue = Title?.ToLowerInvariant();

            var currentApp = Application.Current as PrismApplication;
            EventAggregator = currentApp?.Container.Resolve<IEventAggregator>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Changes the shared model in place, stamping the current local time and the new category.
        /// It then raises change notifications for the two displayed properties that read from the
        /// model.
        /// </summary>
        public void Update(LibraryCategory category)
        {
            _model.LastModified = DateTime.Now;
            _model.Category = category;

            OnPropertyChanged(nameof(LastModified));
            OnPropertyChanged(nameof(ThumbnailPath));
        }

        /// <summary>
        /// Publishes only the path. Removing the file is left to subscribers of
        /// DeleteDocumentFromLibraryEvent.
        /// </summary>
        private void DeleteFile()
        {
            EventAggregator.GetEvent<DeleteDocumentFromLibraryEvent>().Publish(this.Path);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
