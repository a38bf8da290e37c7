using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.FirebasePushNotification;
using Syncfusion.SfPullToRefresh.XForms;
using Newtonsoft.Json.Linq;
using FFImageLoading.Forms;
using CalraRen.Helper;

namespace CalraRen.View
{
    public partial class UserInbox : ContentPage
    {
        string ReplierID;

        UserInboxBusinessLogic.UserInboxBusinessLogic businessLogic;
        IList<UserInboxModel> inboxArr;
        OpenThreadRequestModel openThreadRequestModel;
        UserInboxRequestModel userInboxRequestModel;

        public UserInbox()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Opened for a specific replier. Passing false for canNavigateBack hides both the menu and
        /// back buttons, and the banner is always shown in this mode.
        /// </summary>
        public UserInbox(string ReplierID, bool canNavigateBack = true)
        {
            InitializeComponent();
            Init();
            this.ReplierID = ReplierID;
            NavigationPage.SetHasNavigationBar(this, false);
            btnMenu.IsVisible = canNavigateBack;
            btnBack.IsVisible = canNavigateBack;
            ImgBanner.IsVisible = true;
        }

        void Init()
        {
            businessLogic = new UserInboxBusinessLogic.UserInboxBusinessLogic();
            inboxArr = new List<UserInboxModel>();
            openThreadRequestModel = new OpenThreadRequestModel();
            userInboxRequestModel = new UserInboxRequestModel();
        }

        /// <summary>
        /// Switches the thread for a new replier without reloading the inbox list.
        /// </summary>
        public void OpenChat(string ReplierID)
        {
            this.ReplierID = ReplierID;
            LoadThread();
        }

        void LoadData()
        {
            Task.Run(async () =>
            {
                userInboxRequestModel.AccountId = LoginInfo.account_id;
                // The request model is reused across loads, so when ReplierID is blank the value
                // sent by an earlier load is left in place.
                if (!String.IsNullOrWhiteSpace(this.ReplierID))
                    userInboxRequestModel.ReplierID = this.ReplierID;

                var inboxResult = await businessLogic.GetUserInboxItem(userInboxRequestModel);

                if (inboxResult != null)
                {
                    inboxArr = inboxResult.UserInbox;
                    inboxListView.ItemsSource = inboxArr;

                    LoadThread();
                }
                else
                {
                    // A null result hides the list and asks the member to pull to refresh again.
                    inboxListView.IsVisible = false;
                    lbInboxMessage.IsVisible = true;
                    lbInboxMessage.Text = "Could not load messages. Please pull to refresh to retry.";
                }

                // Keeps the pull-to-refresh spinner up about one second after the load ends, on
                // success and on failure.
                await Task.Delay(1000);
                indicator.IsRefreshing = false;
            });
        }

        void LoadThread(bool isFromSearch = false, int threadIndex = -1)
        {
            if (App.NetworkConnected)
            {
                Task.Run(async () =>
                {
                    // The greeting is reset on every load, before it is known whether a thread
                    // exists.
                    UserDatingHelper.Instance.LBL_NO_THREAD = "Welcome! It's time to meet new friends.";

                    // The thread loads only with a logged-in account and a non-empty inbox.
                    // Otherwise nothing on the thread side changes.
                    if (!String.IsNullOrWhiteSpace(LoginInfo.account_id) && inboxArr?.Count > 0)
                    {
                        openThreadRequestModel.AccountId = LoginInfo.account_id;
                        if (isFromSearch)
                        {
                            // When isFromSearch is true, threadIndex must be a valid index into
                            // inboxArr. The default of -1 is only meant for the non-search path.
                            openThreadRequestModel.ReplierId = inboxArr[threadIndex].ReplierID;
                            userMessages.Title = inboxArr[threadIndex].ReplierUserName;
                        }
                        else
                        {
                            openThreadRequestModel.ReplierId = this.ReplierID;
                            if (!String.IsNullOrWhiteSpace(this.ReplierID))
                            {
                                // The replier is looked up by a culture-sensitive, case-sensitive
                                // String.Compare. The title becomes null when no inbox entry
                                // matches.
                                var replierIndex = inboxArr.FirstOrDefault(i => String.Compare(i.ReplierID, this.ReplierID) == 0);
                                userMessages.Title = replierIndex?.ReplierUserName;
                            }
                        }

                        var threadResult = await businessLogic.GetThreadItem(openThreadRequestModel);
                        if (threadResult != null)
                        {
                            // Clearing the source first makes the list rebind even if the same
                            // collection instance comes back.
                            userMessages.ItemsSource = null;
                            userMessages.ItemsSource = threadResult.ConvoThread;

                            btnNewMessage.IsVisible = false;
                            // Options start visible only when the thread has messages.
                            // CheckDeleteOption then sets them visible whenever a source is
                            // present.
                            btnMessageOptions.IsVisible = threadResult.ConvoThread.Count > 0;
                            CheckDeleteOption();
                        }
                        else
                        {
                            userMessages.ItemsSource = null;
                            btnMessageOptions.IsVisible = false;

                            imgNoThread.IsVisible = true;
                            lblNoThread.IsVisible = true;
                            // The "Say hi" text is used only when the replier appears in the
                            // inbox. Otherwise the greeting from above stays and the new-message
                            // button is disabled.
                            if (!String.IsNullOrWhiteSpace(this.ReplierID))
                            {
                                var replierIndex = inboxArr.FirstOrDefault(i => String.Compare(i.ReplierID, this.ReplierID) == 0);
                                if (replierIndex != null)
                                {
                                    btnNewMessage.IsVisible = false;
                                    btnNewMessage.IsEnabled = true;
                                    lblNoThread.IsVisible = true;
                                    lblNoThread.Text = $"Say hi to {replierIndex?.ReplierUserName}!";
                                }
                                else
                                {
                                    btnNewMessage.IsVisible = false;
                                    btnNewMessage.IsEnabled = false;
                                }
                            }
                            else
                            {
                                btnNewMessage.IsVisible = false;
                                btnNewMessage.IsEnabled = false;
                            }
                        }
                    }
                });
            }
            else
            {
                DisplayAlert("No Internet Connection", "Displaying last existing data.", "OK");
            }
        }

        /// <summary>
        /// The navigation bar is restored before leaving. Returning false leaves the default back
        /// handling in place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            NavigationPage.SetHasNavigationBar(this, true);
            return false;
        }

        /// <summary>
        /// Assumes this page sits in an AbsoluteLayout whose parent is a BasePage.
        /// </summary>
        void BtnCustomization_OnTapped(object sender, EventArgs e)
        {
            ((Parent as AbsoluteLayout).Parent as BasePage).LoadCustomizationPopup();
        }

        void BtnBack_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync(false);
        }

        async void InboxListView_Tapped(UserInboxModel userInboxModel)
        {
            // The button's glyph is the only record of search state: "⌧" means search is open and
            // "⌕" means it is closed. Every check and toggle must use the same two characters.
            if (BtnSearch.Text == "⌧")
            {
                SearchEntry.Text = "";
                SearchEntry.Unfocus();

                Task.Run(async () =>
                {
                    // Waits 100 ms after unfocusing the entry, then restores the full list and the
                    // selection on the main thread.
                    await Task.Delay(100);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BtnSearch.Text = "⌕";
                        inboxListView.ItemsSource = inboxArr;

                        try
                        {
                            if (!String.IsNullOrWhiteSpace(this.ReplierID))
                            {
                                // Reselects the current replier in the unfiltered list and reopens
                                // that thread by index. Any exception while doing so is dropped by
                                // the empty catch.
                                var replierIndex = inboxArr.IndexOf(inboxArr.FirstOrDefault(i => String.Compare(i.ReplierID, this.ReplierID) == 0));
                                inboxListView.SelectedItem = inboxArr[replierIndex];

                                LoadThread(true, replierIndex);
                            }
                        }
                        catch
                        {
                        }
                    });
                });
            }
            else
            {
                if (String.IsNullOrWhiteSpace(userInboxModel.ReplierID))
                {
                    // A tapped item with no ReplierID falls back to the inbox entry for the
                    // current replier, which may be null.
                    userInboxModel = inboxArr.FirstOrDefault(i => String.Compare(i.ReplierID, this.ReplierID) == 0);
                }

                // Hidden users (IsHidden 1) block opening a conversation before any navigation.
                if (userInboxModel?.IsHidden == 1)
                {
                    await UserDatingHelper.Instance.CreateAlert("Sorry", "This user is not accepting messages.");
                    return;
                }

                if (userInboxModel != null)
                {
                    // This path reaches BasePage through Parent.Parent with no AbsoluteLayout
                    // cast, unlike the other handlers.
                    var basePage = this.Parent.Parent as BasePage;
                    // The 1/0 flags are turned into booleans for anonymous and broadcast mode.
                    basePage.NavigateMessages(userInboxModel.IsAnonymous == 1, userInboxModel.IsBroadcast == 1, userInboxModel.ReplierID);
                }
            }
        }

        void UserThumbImage_Tapped(object sender, EventArgs e)
        {
            if (e is TappedEventArgs me)
            {
                if (me != null)
                {
                    if (me.Parameter != null)
                    {
                        // The parameter is the row's AdID bound in the item template. "True" shows
                        // the private-photo alert, "False" opens the photo viewer, and any other
                        // value does nothing.
                        string arttibute = me.Parameter as string;
                        switch (arttibute)
                        {
                            case "True":
                                _ = UserDatingHelper.Instance.CreateAlert("Sorry",
                                    "This user has chosen to keep their profile photo private.");
                                break;
                            case "False":
                                UserDatingHelper.Instance.LoadPhotoViewer();
                                break;
                        }
                    }
                }
            }
        }

        async void InfoIcon_Tapped(object sender, EventArgs e)
        {
            if (sender is Image image)
            {
                if (!String.IsNullOrWhiteSpace(image.ClassId))
                {
                    bool is_anonymous = image.ClassId.Equals(ImageSource.FromFile("incognito_icon.png")) ? true : false;
                    string message = is_anonymous ? "Created with the anonymous account." : "Created with the regular account.";
                    await UserDatingHelper.Instance.CreateAlert("INFORMATION", message);
                }
            }
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the cursor at the end of the text whenever the text is not blank.
            if (!String.IsNullOrWhiteSpace((sender as Entry).Text))
                (sender as Entry).CursorPosition = (sender as Entry)?.Text.Length ?? 0;
        }

        void CheckDeleteOption()
        {
            // Any exception in this block is swallowed, so the button states set earlier by
            // LoadThread stay as they were.
            try
            {
                if (userMessages.ItemsSource != null)
                {
                    int myIndex = inboxArr.IndexOf(inboxArr.FirstOrDefault(i => String.Compare(i.ReplierID, this.ReplierID) == 0));

                    btnMessageOptions.IsVisible = true;
                    // The delete option is shown only when this thread's anonymous flag, written
                    // as "Y" or "N", equals LoginInfo.anonymous_only, and a null or blank setting
                    // counts as "N". So IsAnonymous 1 with "Y" shows it, and IsAnonymous 0 with no
                    // setting also shows it. String.Compare is case-sensitive here, so "y" would
                    // not match "Y".
                    btnDeleteOption.IsVisible = String.Compare(inboxArr[myIndex].IsAnonymous == 1 ? "Y" : "N",
                        String.IsNullOrWhiteSpace(LoginInfo.anonymous_only) ?
                            "N" : LoginInfo.anonymous_only) == 0;
                    btnNewMessage.IsVisible = false;
                    btnMessageOptions.IsEnabled = true;
                    btnNewMessage.IsEnabled = true;
                }
                else
                {
                    btnMessageOptions.IsVisible = false;
                    btnMessageOptions.IsEnabled = false;
                }
            }
            catch { }
        }

        void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;

            try
            {
                // An empty entry restores the full inbox. Otherwise the filter is a
                // case-insensitive substring match on ReplierUserName, done via ToUpperInvariant
                // on both sides.
                if (entry.Text == "")
                    inboxListView.ItemsSource = inboxArr;
                else
                    inboxListView.ItemsSource = new List<UserInboxModel>(
                        inboxArr.Where(i => i.ReplierUserName.ToUpperInvariant().Contains(e.NewTextValue.ToUpperInvariant())));
            }
            catch { }
        }

        void BtnSearch_Clicked(System.Object sender, System.EventArgs e)
        {
            if (BtnSearch.Text == "⌕")
            {
                // Search opens only when there is at least one conversation to filter.
                if (inboxArr?.Count > 0)
                {
                    BtnSearch.Text = "⌧";
                    // The thread is hidden by opacity rather than visibility, so its layout space
                    // is kept while searching.
                    userMessages.Opacity = 0;
                    inboxListView.ItemsSource = inboxArr;

                    SearchEntry.Text = "";
                    SearchEntry.Focus();

                    try
                    {
                        ForceLayout();
                    }
                    catch { }
                }
            }
            else
            {
                SearchEntry.Text = "";
                SearchEntry.Unfocus();

                Task.Run(async () =>
                {
                    // Same closing sequence as in InboxListView_Tapped, but it also makes the
                    // thread visible again.
                    await Task.Delay(100); Device.BeginInvokeOnMainThread(() =>
                    {
                        BtnSearch.Text = "⌕";
                        userMessages.Opacity = 1;
                        inboxListView.ItemsSource = inboxArr;

                        try
                        {
                            if(!String.IsNullOrWhiteSpace(this.ReplierID))
                            {
                                var replierIndex = inboxArr.IndexOf(inboxArr.FirstOrDefault(i => String.Compare(i.ReplierID, this.ReplierID) == 0));
                                inboxListView.SelectedItem = inboxArr[replierIndex];

                                LoadThread(true, replierIndex);
                            }
                        }
                        catch { }
                    });
                });
            }
        }

        void BtnMessageOptions_Clicked(object sender, EventArgs e)
        {
            // Options cannot be toggled while search is open, because the list then shows a
            // filtered source.
            if (BtnSearch.Text == "⌧")
            {
                ((Parent as AbsoluteLayout).Parent as BasePage).DisplayToast("Close search first");
                return;
            }

            MessageOptionsContainer.IsVisible = !MessageOptionsContainer.IsVisible;
        }

        void BtnDeleteOption_Clicked(object sender, EventArgs e)
        {
            ((Parent as AbsoluteLayout).Parent as BasePage).DisplayDialog(default, "Alert",
                "You are about to delete all incognito conversations. This will also remove them for the other party. Are you sure you want to proceed?",
                "CANCEL", "YES",
                () =>
                {
                    // The current ReplierID is passed on, and DeleteIncognitoOption turns null
                    // into an empty string before sending.
                    DeleteIncognitoOption(this.ReplierID);
                    MessageOptionsContainer.IsVisible = false;
                });
        }

        async void DeleteIncognitoOption(string replierID)
        {
            var basePage = (Parent as AbsoluteLayout).Parent as BasePage;
            // The activity overlay is turned off at the end on success, on a false result and
            // after a caught exception alike.
            basePage.SetActivity(true);
            basePage.activityIndicator.Color = Color.White;

            try
            {
                SoftDeleteModel softDeleteMessageModel = new SoftDeleteModel()
                {
                    AccountId = LoginInfo.account_id,
                    ReplierId = replierID ?? ""
                };

                var result = await businessLogic.DeleteIncognitoOption(softDeleteMessageModel);
                if (result)
                {
                    // After the server reports success, only the entries with IsAnonymous 0 are
                    // kept locally and the inbox is not fetched again. A new list is built, so
                    // inboxArr and the list view's source are swapped together.
                    inboxArr = inboxArr.Where(i => i.IsAnonymous == 0).ToList();
                    inboxListView.ItemsSource = inboxArr;
                    inboxListView.SelectedItem = null;
                    userMessages.ItemsSource = null;
                    btnMessageOptions.IsVisible = false;
                    basePage.DisplayToast("Messages deleted");
                }
                else
                    basePage.DisplayToast("Unable to delete the conversation. Please retry.");
            }
            catch
            {
                basePage.DisplayToast("Unable to delete the conversation. Please retry.");
            }

            basePage.SetActivity(false);
        }

        void Indicator_Refreshing(System.Object sender, System.EventArgs e)
        {
            LoadData();
        }

        void BtnGoToMatches_Clicked(object sender, EventArgs e)
        {
            var basePage = Parent.Parent as BasePage;
            basePage.SwitchFrames(6);
        }

        void BtnMenu_Clicked(object sender, System.EventArgs e)
        {
            // Filter settings are loaded and the popup colors refreshed only the first time, while
            // no settings exist yet.
            if (App.LocalSettings.FilterSettings == null)
            {
                UserDatingHelper.Instance.LoadSettingsFilters();
                UserDatingHelper.Instance.FilterMatchesPopup.RefreshPopupColors();
            }

            // Opens the same frame index as BtnGoToMatches_Clicked, but with the filters link made
            // visible.
            UserDatingHelper.Instance.GoTo_MatchFilters.IsVisible = true;
            ((Parent as AbsoluteLayout).Parent as BasePage).SwitchFrames(6);
        }

        void BtnMessageBuilder_Clicked(System.Object sender, System.EventArgs e)
        {
            // Composing a new message is blocked while search is open.
            if (BtnSearch.Text == "⌧")
            {
                ((Parent as AbsoluteLayout).Parent as BasePage).DisplayToast("Close search first");
                return;
            }

            var basePage = this.Parent.Parent as BasePage;
            basePage.NavigateMessages();
        }

        /// <summary>
        /// Builds one inbox row: a framed grid with four columns and two rows. The columns, scaled
        /// through scaleHelper, are the info icon (35), the thumbnail (90), the text taking the
        /// remaining width, and the status icons (20).
        /// </summary>
        DataTemplate CreateInboxItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The converters are looked up each time the template creates a row, first in page
                // resources and then in application resources.
                var scaleHelper = FindConverter("scaleHelper");
                var colorConverter = FindConverter("colorConverter");

                var frame = new Frame
                {
                    HasShadow = false,
                    BorderColor = Color.Gray,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.Transparent
                };
                frame.SetBinding(Frame.CornerRadiusProperty, Scaled(scaleHelper, "height=4"));
                frame.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,2,0,2"));
                frame.SetBinding(Layout.PaddingProperty, Scaled(scaleHelper, "thickness=1,1,1,1"));

                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = Color.Transparent
                };
                grid.SetBinding(VisualElement.HeightRequestProperty, Scaled(scaleHelper, "height=85"));
                grid.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=4,0,4,0|0,0,0,0"));
                grid.SetBinding(Layout.PaddingProperty, Scaled(scaleHelper, "thickness=0,0,0,0"));

                var infoColumn = new ColumnDefinition();
                infoColumn.SetBinding(ColumnDefinition.WidthProperty, Scaled(scaleHelper, "width=35"));
                grid.ColumnDefinitions.Add(infoColumn);
                var thumbColumn = new ColumnDefinition();
                thumbColumn.SetBinding(ColumnDefinition.WidthProperty, Scaled(scaleHelper, "width=90"));
                grid.ColumnDefinitions.Add(thumbColumn);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var iconsColumn = new ColumnDefinition();
                iconsColumn.SetBinding(ColumnDefinition.WidthProperty, Scaled(scaleHelper, "width=20"));
                grid.ColumnDefinitions.Add(iconsColumn);
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());

                var infoImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("black"),
                    DownsampleToViewSize = true,
                    Source = ImageSource.FromFile("black_i_icon.png")
                };
                // The info image spans both rows so it stays vertically centred in the row.
                Grid.SetRowSpan(infoImage, 2);
                infoImage.SetBinding(VisualElement.WidthRequestProperty, Scaled(scaleHelper, "width=18"));
                infoImage.SetBinding(VisualElement.HeightRequestProperty, Scaled(scaleHelper, "height=18"));
                grid.Children.Add(infoImage);

                var infoIcon = new BoxView { Color = Color.Transparent, StyleId = "InfoIcon" };
                // The transparent box carries ThumbUrl in ClassId, and InfoIcon_Tapped reads it
                // from there. It sits in column 0 over the info image.
                infoIcon.SetBinding(Element.ClassIdProperty, "ThumbUrl");
                var infoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                infoTap.Tapped += InfoIcon_Tapped;
                infoIcon.GestureRecognizers.Add(infoTap);
                grid.Children.Add(infoIcon);

                var thumbImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("black"),
                    DownsampleToViewSize = true
                };
                Grid.SetColumn(thumbImage, 1);
                Grid.SetRowSpan(thumbImage, 2);
                thumbImage.SetBinding(CachedImage.SourceProperty, "ThumbUrl");
                // ReplierID is stored in the thumbnail's ClassId.
                thumbImage.SetBinding(Element.ClassIdProperty, "ReplierID");
                thumbImage.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,5,5,5"));
                thumbImage.SetBinding(VisualElement.HeightRequestProperty, Scaled(scaleHelper, "height=85"));
                var thumbTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                thumbTap.Tapped += UserThumbImage_Tapped;
                // AdID is passed as the tap parameter, and UserThumbImage_Tapped expects it to
                // read "True" or "False".
                thumbTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "AdID");
                thumbImage.GestureRecognizers.Add(thumbTap);
                grid.Children.Add(thumbImage);

                var onlineIndicator = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(5, 13, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 10,
                    WidthRequest = 10,
                    CornerRadius = 5
                };
                Grid.SetRow(onlineIndicator, 0);
                Grid.SetColumn(onlineIndicator, 1);
                // The dot's color comes from IsOnline through colorConverter. When IsOnline equals
                // "0" the dot is dimmed to 25% opacity.
                onlineIndicator.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsOnline", converter: colorConverter));
                // The dot is hidden when any of IsHidden, Expired or Flagged matches "true".
                onlineIndicator.Triggers.Add(HiddenWhenTrue("IsHidden"));
                onlineIndicator.Triggers.Add(HiddenWhenTrue("Expired"));
                onlineIndicator.Triggers.Add(HiddenWhenTrue("Flagged"));
                var offlineTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("IsOnline"), Value = "0" };
                offlineTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.25 });
                onlineIndicator.Triggers.Add(offlineTrigger);
                grid.Children.Add(onlineIndicator);

                var photoCountLabel = new Label
                {
                    TextColor = Color.White,
                    InputTransparent = true,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                Grid.SetColumn(photoCountLabel, 1);
                // The photo count overlays the thumbnail's top-right corner and ignores touches,
                // so taps reach the thumbnail.
                Grid.SetRowSpan(photoCountLabel, 2);
                photoCountLabel.SetBinding(Label.TextProperty, "PhotoCount");
                photoCountLabel.SetBinding(Label.FontSizeProperty, Scaled(scaleHelper, "height=15"));
                photoCountLabel.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,5,7,0"));
                grid.Children.Add(photoCountLabel);

                var textStack = new StackLayout();
                Grid.SetColumn(textStack, 2);
                Grid.SetRowSpan(textStack, 2);

                var headlineLabel = new Label
                {
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                headlineLabel.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,0,0,0"));
                // Every row's headline starts with a red "re: " before the bound headline text.
                var replyPrefix = new Span { Text = "re: ", TextColor = Color.Red, FontFamily = Constants.SF_UI_TEXT_REGULAR };
                replyPrefix.SetBinding(Span.FontSizeProperty, Scaled(scaleHelper, "fontSize=16"));
                var headlineSpan = new Span { TextColor = Color.White, FontFamily = Constants.SF_UI_TEXT_REGULAR };
                headlineSpan.SetBinding(Span.TextProperty, "Headline");
                headlineSpan.SetBinding(Span.FontSizeProperty, Scaled(scaleHelper, "fontSize=16"));
                var formattedHeadline = new FormattedString();
                formattedHeadline.Spans.Add(replyPrefix);
                formattedHeadline.Spans.Add(headlineSpan);
                headlineLabel.FormattedText = formattedHeadline;
                textStack.Children.Add(headlineLabel);

                // The description is capped at two lines, and the headline above it at one.
                var descriptionLabel = new Label
                {
                    MaxLines = 2,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.SetBinding(Label.FontSizeProperty, Scaled(scaleHelper, "fontSize=16"));
                descriptionLabel.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,0,0,0"));
                textStack.Children.Add(descriptionLabel);
                grid.Children.Add(textStack);

                // The location label sits at the bottom of the text column, over the same cells as
                // the text stack.
                var locationLabel = new Label
                {
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                Grid.SetColumn(locationLabel, 2);
                Grid.SetRowSpan(locationLabel, 2);
                locationLabel.SetBinding(Label.TextProperty, "ImgLocDescription");
                locationLabel.SetBinding(Label.FontSizeProperty, Scaled(scaleHelper, "fontSize=12"));
                locationLabel.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,10,0,5"));
                grid.Children.Add(locationLabel);

                // The location, image and message icons stack at the bottom right. Only the
                // location icon is taller, 17 against 15.
                var iconStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Vertical
                };
                Grid.SetColumn(iconStack, 3);
                Grid.SetRowSpan(iconStack, 2);
                iconStack.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,0,5,5"));
                iconStack.Children.Add(CreateStatusIcon(scaleHelper, "LocationIconSrc", "height=17"));
                iconStack.Children.Add(CreateStatusIcon(scaleHelper, "ImageIconSrc", "height=15"));
                iconStack.Children.Add(CreateStatusIcon(scaleHelper, "MessageIconSrc", "height=15"));
                grid.Children.Add(iconStack);

                frame.Content = grid;
                return frame;
            });
        }

        /// <summary>
        /// Every status icon gets a scaled width of 15, and only the height parameter varies per
        /// icon.
        /// </summary>
        Image CreateStatusIcon(IValueConverter scaleHelper, string sourcePath, string heightParameter)
        {
            var icon = new Image
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true
            };
            icon.SetBinding(Image.SourceProperty, sourcePath);
            icon.SetBinding(VisualElement.WidthRequestProperty, Scaled(scaleHelper, "width=15"));
            icon.SetBinding(VisualElement.HeightRequestProperty, Scaled(scaleHelper, heightParameter));
            return icon;
        }

        static DataTrigger HiddenWhenTrue(string path)
        {
            // The trigger matches the bound value against the string "true".
            var trigger = new DataTrigger(typeof(Frame)) { Binding = new Binding(path), Value = "true" };
            trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            return trigger;
        }

        /// <summary>
        /// Binds the whole row item ("."), so the converter gets the item plus a parameter string
        /// such as "height=85" and returns the scaled value.
        /// </summary>
        static Binding Scaled(IValueConverter converter, string parameter)
        {
            return new Binding(".", converter: converter, converterParameter: parameter);
        }

        IValueConverter FindConverter(string key)
        {
            // Page resources take priority over application resources. A key missing from both
            // makes the application dictionary's indexer throw KeyNotFoundException.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            return Application.Current.Resources[key] as IValueConverter;
        }
    }
}
