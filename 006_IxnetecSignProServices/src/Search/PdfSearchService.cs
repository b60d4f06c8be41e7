using System;
using System.Windows;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Ixnetec.SignPro.Models.Extensions;

namespace Ixnetec.SignPro.Services.Search
{
	/// <summary>
	/// Handles Search logic
	/// </summary>
	public class PdfSearchService : IPdfSearchService<PdfDocument>
	{
		#region Fields

		/// <summary>
		/// This contains the current PdfFind object.
		/// </summary>
		private PdfFind _currentFind;

		/// <summary>
		/// The index of the last page of the document.
		/// </summary>
		private int _totalPages;

		/// <summary>
		/// The pdf document.
		/// </summary>
		private PdfDocument _pdf;

		/// <summary>
		/// The current search page
		/// </summary>
		private int _currentPage;

		/// <summary>
		/// Current search phrase
		/// </summary>
		private string _searchPhrase;

		/// <summary>
		/// should search be case sensitive
		/// </summary>
		private bool _matchCase;

		/// <summary>
		/// should search find whole word
		/// </summary>
		private bool _matchWholeWord;

		/// <summary>
		/// should search run in reverse order
		/// </summary>
		private bool _shouldSearchUp;

		#endregion

		#region Events

		/// <summary>
		/// Fires if nothing is found in the document.
		/// </summary>
		public event EventHandler NothingFound;

		/// <summary>
		/// Fires when the end of the document is reached.
		/// </summary>
		public event EventHandler DocumentEndReached;

		/// <summary>
		/// Fires when the text is found in the current document.
		/// Provides the found <see cref="SearchResult"/> with the page index and found text bounds.
		/// </summary>
		public event EventHandler<SearchResult> TextFound;

		#endregion

		#region Public methods

		/// <summary>
		/// Inits the searcher with <see cref="PdfDocument"/> associated with it.
		/// </summary>
		/// <param name="pdfDoc">The associated document for seraching.</param>
		public void Initialize(PdfDocument pdfDoc)
		{
			_pdf = pdfDoc;
		}

		/// <summary>
		/// Finds the next occurrence of <paramref name="searchPhrase"/> in the <seealso cref="PdfDocument"/>.
		/// </summary>
		/// <param name="searchPhrase">The phrase to be searched for.</param>
		/// <param name="shouldSearchUp">Should the search up (reverse order).</param>
		/// <param name="matchCase">Makes the search case sensitive.</param>
		/// <param name="matchWholeWord">Makes the search for a whole word.</param>
		public void FindNext(string searchPhrase, bool shouldSearchUp, bool matchCase = false,
			bool matchWholeWord = false)
		{
			// Changing the phrase or any search option drops the current find so the next search
			// starts over; only a new phrase resets the page: to 0, or searching up to -1, which
			// stands for the last page.
			if (_searchPhrase != searchPhrase)
			{
				_currentFind = null;
				_currentPage = shouldSearchUp ? -1 : 0;
				_searchPhrase = searchPhrase;
			}

			if (shouldSearchUp != _shouldSearchUp)
			{
				_currentFind = null;
				_shouldSearchUp = shouldSearchUp;
			}

			if (matchCase != _matchCase)
			{
				_currentFind = null;
				_matchCase = matchCase;
			}

			if (matchWholeWord != _matchWholeWord)
			{
				_currentFind = null;
				_matchWholeWord = matchWholeWord;
			}

			FindNext();
		}

		/// <summary>
		/// Finds the next (in reversive order if <see cref="PdfSearchService._shouldSearchUp"/> equals true)
		/// occurrence of <see cref="_searchPhrase"/> in the <seealso cref="PdfDocument"/>.
		/// </summary>
		private void FindNext()
		{
			if (string.IsNullOrEmpty(_searchPhrase))
			{
				return;
			}

			if (_currentFind == null)
			{
				// _totalPages holds the last page index, not the count; for 5 pages it is 4.
				_totalPages = _pdf.Pages.Count - 1;

				var findFlags = (_matchCase ? FindFlags.MatchCase : FindFlags.None) |
				                (_matchWholeWord ? FindFlags.MatchWholeWord : FindFlags.None);

				if (_shouldSearchUp)
				{
					// Searching up starts at the last position where the phrase still fits on the
					// page and steps back one phrase length at a time until a match is found or
					// the start of the page has been searched, then moves back page by page. A match
					// raises TextFound.
					if (_currentPage < 0)
					{
						_currentPage = _totalPages;
					}

					var searchStringLength = _searchPhrase.Length;
					while (true)
					{
						var startIndex = _pdf.Pages[_currentPage].Text.CountChars - searchStringLength;
						do
						{
							_currentFind = _pdf.Pages[_currentPage].Text.Find(_searchPhrase, findFlags, Math.Max(startIndex, 0));
							startIndex -= searchStringLength;
						} while (_currentFind == null && startIndex > -searchStringLength);

						if (_currentFind != null || _currentPage == 0)
						{
							break;
						}

						_currentPage--;
					}

					if (_currentFind != null)
					{
						OnTextFound(_currentPage, _currentFind.FoundText.Rects[0].ToRect());
					}
				}
				else
				{
					// Searching down moves forward page by page; FindInPage sets _currentFind and
					// raises TextFound for the first match it finds.
					while (_currentPage <= _totalPages && FindInPage(_currentPage, _searchPhrase, findFlags) == false)
					{
						_currentPage++;
					}
				}

				if (_currentFind == null)
				{
					OnNothingFound();
					// When nothing is found, the page goes back to the first (or, searching up, the
					// last) so the next search starts from the beginning.
					_currentPage = _shouldSearchUp ? _totalPages : 0;
					return;
				}
			}
			else
			{
				if (_shouldSearchUp)
				{
					if (_currentFind.FindPrev())
					{
						OnTextFound(_currentPage, _currentFind.FoundText.Rects[0].ToRect());
						return;
					}

					_currentFind = null;

					// Past the first match on a page, searching moves to the neighbouring page and
					// starts a fresh find there through the public overload.
					if (_currentPage != 0)
					{
						_currentPage--;
						FindNext(_searchPhrase, true, _matchCase, _matchWholeWord);
						return;
					}

					OnDocumentEndReached();
					return;
				}

				if (_currentFind.FindNext())
				{
					OnTextFound(_currentPage, _currentFind.FoundText.Rects[0].ToRect());
					return;
				}

				_currentFind = null;

				if (_currentPage < _totalPages)
				{
					_currentPage++;
					FindNext(_searchPhrase, false, _matchCase, _matchWholeWord);
					return;
				}

				OnDocumentEndReached();
			}
		}

		#endregion

		#region Events invoking

		/// <summary>
		/// Raises the <see cref="NothingFound"/> event in cases when nothing can be found.
		/// </summary>
		protected virtual void OnNothingFound()
		{
			NothingFound?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="TextFound"/> when there is a match in the PDF document.
		/// </summary>
		/// <param name="currentPage">The page index of the match.</param>
		/// <param name="rect">The found text bound.</param>
		protected virtual void OnTextFound(int currentPage, Rect rect)
		{
			var writeAccessSearchResult = new SearchResult(currentPage, rect);
			TextFound?.Invoke(this, writeAccessSearchResult);
		}

		/// <summary>
		/// Raises the <see cref="DocumentEndReached"/> event.
		/// </summary>
		protected virtual void OnDocumentEndReached()
		{
			DocumentEndReached?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Finds the <paramref name="searchPhrase"/> in the given page
		/// </summary>
		/// <param name="pageToSearch">The page to search in.</param>
		/// <param name="searchPhrase">The phrase to search for.</param>
		/// <param name="findFlags">The flags for the search.:<see cref="FindFlags"/></param>
		/// <returns>True, if the <paramref name="searchPhrase"/> is found in the <paramref name="pageToSearch"/>.</returns>
		private bool FindInPage(int pageToSearch, string searchPhrase, FindFlags findFlags)
		{
			var page = _pdf.Pages[pageToSearch];
			_currentFind = page.Text.Find(searchPhrase, findFlags, 0);
			if (_currentFind != null)
			{
				// Only the first rectangle of a match is reported, even when the match spans
				// several rectangles.
				foreach (var rect in _currentFind.FoundText.Rects)
				{
					OnTextFound(_currentPage, rect.ToRect());
					return true;
				}
			}
			else
			{
				return false;
			}

			return false;
		}

		#endregion

		public class SearchResult
		{
			public int PageIndex { get; }
			public Rect TextBound { get; }
			public SearchResult(int pageIndex, Rect textBound)
			{
				PageIndex = pageIndex;
				TextBound = textBound;
			}
		}
	}
}
