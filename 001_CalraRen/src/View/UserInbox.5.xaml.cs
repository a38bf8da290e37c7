using Plugin.Media;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.Helper;
using CalraRen.Helper.LVDataTemplates;
using static MarcTron.Plugin.Controls.AdSize;
namespace CalraRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInbox : ContentPage
    {
        #region Variables
        MyInboxModel myInboxModel = new MyInboxModel();
        #endregion
        #region constructor
        public UserInbox()
        {
            InitializeComponent();
            this.adBannerView.IsTest = true;
            this.adBannerView.AdSize = SMART_BANNER;
            // The banner shows only when the remove-ads purchase is absent and ads are enabled
            // app-wide; either condition alone hides it.
            this.adBannerView.IsVisible = !App.PurchasedProductDict.ContainsKey(Constants.ADS_REMOVED_KEY) && App.isAdDisplay;
        }
        #endregion
        #region Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var itemList = App.setInboxMessageCount();
            // The marshalled block awaits the inbox call before it rebinds the profile source and
            // follows a pending notification, so the detail view opens only after the inbox has
            // loaded.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // With no network or an empty count list, the fetch is skipped, but the profile
                // source is still rebuilt from the cached basic details.
                if (Constants.IsNetworkStatus() && itemList.Count > 0)
                {
                    LoadingIndicator.IsVisible = true;
                    await myInboxModel.CallMyInbox(itemList);
                    LoadingIndicator.IsVisible = false;
                }
                // A new view model is assigned on every appearance, so the header always reflects
                // the latest basic details.
                appData.ItemSource = new ProfileCollectionViewModel(Constants.USER_BASIC_DETAIL);
                // The flag is cleared before navigating so that coming back to this page does not
                // open the detail view again.
                if (App.IsFromNotification)
                {
                    App.IsFromNotification = false;
                    await Shell.Current.GoToAsync($"{ViewNames.DetailInboxView}");
                }
            });
        }

        #endregion
        #region Events
        private async void Image_Tapped(object sender, TappedEventArgs e)
        {
            if (Constants.IsNetworkStatus())
            {
                var image = ((Image)sender);
                // Navigation runs only when the tapped image is bound to a profile, and it passes
                // that profile's id to the gallery.
                if(image.BindingContext is ProfileCollectionViewModel contextModel)
                await Shell.Current.GoToAsync($"{ViewNames.GallaryView}?EntityID={contextModel.Id}");
            }
        }
        private async void ProfileImage_Tapped(object sender, TappedEventArgs e)
        {
            if (Constants.IsNetworkStatus())
            {
                var image = ((Image)sender);
                if (image.BindingContext is ProfileCollectionViewModel contextModel)
                    await Shell.Current.GoToAsync($"{ViewNames.UserProfileView}?{nameof(UserProfile.ItemId)}={contextModel.Id}");
            }
        }

        private async void OnMessageTapped(object sender, TappedEventArgs e)
        {
            if(sender is Grid grid && grid.BindingContext is InboxItemsViewModel inboxItems)
            {
                await Shell.Current.GoToAsync($"{ViewNames.DetailInboxView}?IsFavorite={inboxItems}");
                InboxItems = inboxItems;
            }
        }

        private async void ToDeleteUserMessage(object sender, EventArgs e)
        {
            var button = ((Button)sender);
            // Deletion needs a connection and a row bound to an inbox item; otherwise the tap does
            // nothing.
            if (Constants.IsNetworkStatus() && button.BindingContext is InboxItemsViewModel itemModel)
            {
                // Marks the data as changed before the delete call starts.
                App.IsChangedLoaded = true;
                Constants.TapVibrate();
                if (itemModel != null)
                    await CallDeleteUserMessage(itemModel);
            }
        }
        #endregion
        #region Templates
        /// <summary>
        /// Builds the list header in code: a centered two-color label over a thin gray separator,
        /// all sized through the given converter.
        /// </summary>
        private sealed class InboxHeaderTemplate
        {
            private readonly IValueConverter scaleHelper;

            internal InboxHeaderTemplate(IValueConverter scaleHelper)
            {
                this.scaleHelper = scaleHelper;
            }

            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // Every size in this template goes through the scale converter, so the header
                // grows with the screen; the parameter names the kind of value and its base size.
                grid.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: scaleHelper, converterParameter: "height=40"));

                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.MarginProperty, new Binding(".", converter: scaleHelper, converterParameter: "thickness=0,0,0,0"));

                var formattedText = new FormattedString();

                // The headline and description share one label, so they wrap as a single run of
                // text in two colors.
                var headlineSpan = new Span
                {
                    TextColor = Color.Red,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                headlineSpan.SetBinding(Span.TextProperty, "Headline");
                headlineSpan.SetBinding(Span.FontSizeProperty, new Binding(".", converter: scaleHelper, converterParameter: "fontSize=16"));
                formattedText.Spans.Add(headlineSpan);

                var descriptionSpan = new Span
                {
                    TextColor = Color.White,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                descriptionSpan.SetBinding(Span.TextProperty, "Description");
                descriptionSpan.SetBinding(Span.FontSizeProperty, new Binding(".", converter: scaleHelper, converterParameter: "fontSize=16"));
                formattedText.Spans.Add(descriptionSpan);

                label.FormattedText = formattedText;
                grid.Children.Add(label);

                // End alignment pins the line to the bottom of the header row, under the centered
                // label.
                var separator = new BoxView
                {
                    Color = Color.Gray,
                    VerticalOptions = LayoutOptions.End
                };
                separator.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: scaleHelper, converterParameter: "height=1"));
                // The negative left inset pulls the line two scaled units past the grid's left
                // edge.
                separator.SetBinding(BoxView.MarginProperty, new Binding(".", converter: scaleHelper, converterParameter: "thickness=-2,0,0,0"));
                grid.Children.Add(separator);

                return grid;
            }
        }
        #endregion
    }
}
