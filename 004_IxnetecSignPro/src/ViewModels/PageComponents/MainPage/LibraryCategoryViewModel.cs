/*
 * Backs one library category's document list: it holds the documents, a case-insensitive title
 * search over them, and a sort order persisted per category. Setting SearchToken lowercases it,
 * keeps the Documents whose lowercase title contains it, and exposes them as MatchedDocuments,
 * which stays null while no search is active. RefreshMatchedDocuments reruns that filter with the
 * stored token after Documents change. Selecting an item publishes it through the event
 * aggregator, and StopSearching clears the search state. Category must be set before SortBy is
 * used, because the settings key is built from it.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;

namespace Ixnetec.SignPro.ViewModels.PageComponents.MainPage
{
    using Settings = Ixnetec.SignPro.Properties.Settings;

    public class LibraryCategoryViewModel : INotifyPropertyChanged
    {
        private readonly IEventAggregator _eventAggregator;
        private string _searchToken;
        private bool _isSearching;
        private MatchedLibraryItemViewModel[] _matchedDocuments;
        private bool _shouldRepeatSorting;

        #region Public Properties

        public DelegateCommand<LibraryItemViewModel> SelectionCommand { get; set; }
        public DelegateCommand StopSearchingCommand { get; set; }

        public LibraryCategory Category { get; set; }
        /// <summary>
        /// Has no backing field: it reads and writes the application settings under PersistenceKey,
        /// so each category keeps its own sort choice across runs. The setter saves the settings,
        /// records a tracking event and then notifies.
        /// </summary>
        public LibrarySortBy SortBy
        {
            get { return (LibrarySortBy)Settings.Default[PersistenceKey]; }
            set
            {
                Settings.Default[PersistenceKey] = value;
                Settings.Default.Save();
                AutoMeasurement.Client.TrackEvent("SortByPropertyChanged", "LibraryView", value.ToString());
                OnPropertyChanged();
            }
        }
        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                _isSearching = value;
                OnPropertyChanged();
            }
        }

        public string SearchToken
        {
            get => _searchToken;
            set
            {
                // The stored token is lowercased to match the lowercase SearchValue of each item,
                // which makes the Contains test case-insensitive. For example, "INV" is stored as
                // "inv" and matches the title "Invoice".
                _searchToken = value?.ToLowerInvariant();
                OnPropertyChanged();

                // Null or empty input ends the search by nulling MatchedDocuments.
                // RefreshMatchedDocuments uses that null as its "no active search" signal.
                if (string.IsNullOrEmpty(value))
                {
                    MatchedDocuments = null;
                    return;
                }

                // Each match becomes a new MatchedLibraryItemViewModel over the same model, so the
                // result list carries split title text for highlighting.
                MatchedDocuments = Documents
                    .Where(d => d.SearchValue.Contains(_searchToken))
                    .Select(d => new MatchedLibraryItemViewModel(d.Model, _searchToken))
                    .ToArray();
            }
        }

        public MatchedLibraryItemViewModel[] MatchedDocuments
        {
            get => _matchedDocuments;
            set
            {
                _matchedDocuments = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<LibraryItemViewModel> Documents
        {
            get => _documents;
            set
            {
                _documents = value;
                OnPropertyChanged();
            }
        }

        public bool ShouldRepeatSorting
        {
            get => _shouldRepeatSorting;
            set
            {
                _shouldRepeatSorting = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #region Private Properties

        /// <summary>
        /// For a Category whose enum name is X, the key is "LibraryXSortBy".
        /// </summary>
        private string PersistenceKey => "Library" + Enum.GetName(typeof(LibraryCategory), Category) + "SortBy";

        #endregion

        /// <summary>
        /// Backing field for Documents. Assigning it directly raises no PropertyChanged, unlike the
        /// property setter.
        /// </summary>
        public ObservableCollection<LibraryItemViewModel> _documents;

        public LibraryCategoryViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            SelectionCommand = new DelegateCommand<LibraryItemViewModel>(OnSelection);

            StopSearchingCommand = new DelegateCommand(StopSearching);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Recomputes the matches from the current Documents and the stored _searchToken, but only
        /// while a search is active. When MatchedDocuments is null, nothing is rebuilt.
        /// </summary>
        public void RefreshMatchedDocuments()
        {
            if (MatchedDocuments != null)
            {
                MatchedDocuments = Documents
                    .Where(d => d.SearchValue.Contains(_searchToken))
                    .Select(d => new MatchedLibraryItemViewModel(d.Model, _searchToken))
                    .ToArray();
            }
        }

        /// <summary>
        /// Clearing SearchToken after turning IsSearching off also sets MatchedDocuments to null
        /// through the SearchToken setter.
        /// </summary>
        private void StopSearching()
        {
            IsSearching = false;
            SearchToken = string.Empty;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Selection leaves this view model as a LibraryItemSelectedEvent carrying the chosen item,
        /// for whichever subscribers handle it.
        /// </summary>
        private void OnSelection(LibraryItemViewModel e)
        {
            _eventAggregator.GetEvent<LibraryItemSelectedEvent>().Publish(e);
        }

    }
}
