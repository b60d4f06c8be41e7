/*
 * Library item that splits its title around the first occurrence of a search token, for
 * highlighted display. The token is found in the lowercase SearchValue, and the same positions are
 * cut from Title, which keeps the original casing.
 */
using Ixnetec.SignPro.Models;

namespace Ixnetec.SignPro.ViewModels.PageComponents.MainPage
{
    public class MatchedLibraryItemViewModel : LibraryItemViewModel
    {
        public MatchedLibraryItemViewModel(LibraryItemModel model, string matchToken) : base(model)
        {
            var matchIndex = SearchValue?.IndexOf(matchToken);
            // With no match, all three text parts stay null.
            if (matchIndex == null || matchIndex == -1)
                return;

            // For Title "Invoice" and token "voi", the index is 2, giving "In", "voi" and "ce".
            BeforeMatchTokenText = Title.Substring(0, matchIndex.Value);
            MatchTokenText = Title.Substring(matchIndex.Value, matchToken.Length);
            AfterMatchTokenText = Title.Substring(matchIndex.Value + matchToken.Length);
        }
        public string BeforeMatchTokenText { get; set; }

        public string MatchTokenText { get; set; }

        public string AfterMatchTokenText { get; set; }
    }
}
