/*
 * Base for first-time-experience pages; a derived page calls OnNavigationRequest, for example when
 * its storyboard completes, to ask its host to move on.
 */
using System;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.Fte
{
    //
    // FTE (first-time-experience)
    //
    public class FteBasePage : UserControl
    {
        //
        // Events
        //
        public event EventHandler NavigationRequest;

        protected virtual void OnNavigationRequest()
        {
            // With no subscriber the call does nothing, and listeners get null event args.
            NavigationRequest?.Invoke(this, null);
        }
    }
}
