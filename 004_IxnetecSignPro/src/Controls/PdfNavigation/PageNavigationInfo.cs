/*
 * Immutable pair of current page and page count, both set once by the constructor.
 */
namespace Ixnetec.SignPro.Controls.PdfNavigation
{
    public class PageNavigationInfo
    {
        public int CurrentPage { get; }
        
        public int PagesCount { get; }

        public PageNavigationInfo(int currentPage, int pagesCount)
        {
            CurrentPage = currentPage;
            PagesCount = pagesCount;
        }
    }
}
