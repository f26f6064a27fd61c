/*
 * Wraps an empty ContentPage as the root of a navigation page. Its content is exposed directly.
 * When the page appears, the Android keyboard resizes the window and the root page's navigation
 * bar is hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Jalmelix.Mobile
{
    public class MideroNavigationPage : NavigationPage
    {
        /// <summary>
        /// Reads and writes the root page's content, so subclasses can place views without managing
        /// the inner page.
        /// </summary>
        public View Content
        {
            get
            {
                return (RootPage as ContentPage).Content;
            }
            set
            {
                (RootPage as ContentPage).Content = value;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, WindowSoftInputModeAdjust.Resize);
            SetHasNavigationBar(RootPage as ContentPage, false);
        }

        public MideroNavigationPage() : base(new ContentPage())
        {

        }
    }
}
