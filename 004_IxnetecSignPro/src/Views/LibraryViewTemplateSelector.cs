using System;
using System.Windows;
using System.Windows.Controls;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;

namespace Ixnetec.SignPro.Views
{
    /// <summary>
    /// Picks the library view template from the category of a LibraryCategoryViewModel; any other
    /// item falls back to the base selector.
    /// </summary>
    public class LibraryViewTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// This is the type, that is shown, when the recent section of the main page is selected. 
        /// </summary>
        public DataTemplate RecentTemplate
        {
            get; set;
        }
        /// <summary>
        /// This is the type, that is shown, when the current template folder is selected in the main page.
        /// </summary>
        public DataTemplate TemplatesTemplate
        {
            get; set;
        }
        /// <summary>
        /// This is the type, that is shown, when the singed documents folder is selected in the main page.
        /// </summary>
        public DataTemplate SignedDocumentsTemplate
        {
            get; set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            LibraryCategoryViewModel t = item as LibraryCategoryViewModel;

            if (t != null)
            {
                switch (t.Category)
                {
                    case LibraryCategory.Recent: return RecentTemplate;
                    case LibraryCategory.Templates: return TemplatesTemplate;
                    case LibraryCategory.SignedDocuments: return SignedDocumentsTemplate;
                    // A category without a matching template fails loudly here instead of showing
                    // an empty view, so a new LibraryCategory value needs a case and a template.
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
