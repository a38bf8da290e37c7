/*
 * Shows the big picture of an inbox row's ad in a popup, loaded from the row's BigImageUrl.
 */
using Rg.Plugins.Popup.Pages;

namespace CalraRen.PopupPages
{
    /// <summary>
    /// The big picture of an inbox row's ad.
    /// </summary>
    public class BigImagePopupPage : PopupPage
    {
        private readonly Models.InboxAdMessages adMessage;

        public BigImagePopupPage(Models.InboxAdMessages adMessage)
        {
            this.adMessage = adMessage;
            // AspectFit scales the whole picture to fit without cropping, and the "black"
            // placeholder is shown until it has loaded.
            Content = new FFImageLoading.Forms.CachedImage { Source = adMessage.BigImageUrl, Aspect = Xamarin.Forms.Aspect.AspectFit, LoadingPlaceholder = "black" };
        }
    }
}
