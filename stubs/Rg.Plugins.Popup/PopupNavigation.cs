// Stand-in for Rg.Plugins.Popup's PopupNavigation (Rg.Plugins.Popup, which NuGet here doesn't
// serve): popups are pushed on and popped from the modal stack of the application's main page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// The popups shown, the top one last.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack => Navigation.ModalStack.OfType<PopupPage>().ToList();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return Navigation.PushModalAsync(page, animate);
        }

        public Task PopAsync(bool animate = true)
        {
            if (!(Navigation.ModalStack.LastOrDefault() is PopupPage))
            {
                throw new InvalidOperationException("No popup is shown.");
            }
            return Navigation.PopModalAsync(animate);
        }

        private static INavigation Navigation => Application.Current.MainPage.Navigation;
    }
}
