/*
 * Shows the signed-in user's own adverts in a pull-to-refresh list and lets them open, hide or
 * unhide, delete, edit or map each one. LoadAds fills the view model's adsListView from
 * App.CalendarAdList, keeping only owned ads. GetUserAdsAsync refreshes that cache from the server
 * when the page appears, on a pull, through the static RefreshList handler and after a successful
 * change. The shared isClicked flag and isClickedMessage block further taps while a request or
 * navigation is pending, and ShowLoading drives a single spinner. InitializeComponent builds the
 * whole layout in code, including the full-screen photo, stats and map overlays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

using FFImageLoading.Forms;

using MarcTron.Plugin.Controls;

using Syncfusion.SfPullToRefresh.XForms;

using CalraRen.DependencyServices;
using CalraRen.Helper;
using CalraRen.Helper.Converters;

namespace CalraRen
{
    public partial class Calendar_Simple : ContentPage
	{
		/// <summary>
		/// Each constructor call replaces this handler, so invoking it reloads only the most
		/// recently created page; the reload is started without being awaited.
		/// </summary>
		public static EventHandler RefreshList;

		RowDefinition BannerSpace;
		Grid mainGrid;
		CachedImage calendarIcon, LetterIcon, BannerImage, BigPhoto;
		Label TitleLabel, ExpiryDayLabel, BigPicViewStatsButton, AgeLabel, HeightLabel, WeightLabel;
		SfPullToRefresh pullToRefresh;
		ListView AdListView;
		StackLayout EmptyCalendartut, StatsOverylaySubStatsStacklayout;
		MTAdView AdMobView;
		Frame BigPicFrameLayout, MapOverlayFramePreviewLayout, StatsOverlayFrameLayout;
		ImageZoom ZoomContent;
		CustomMapUnMove customMapPreview;
		ActivityIndicator loadingSpinner;

		CalendarSimpleVM vm;
		/// <summary>
		/// True while a server change, an ad fetch or a navigation push is pending. Handlers that
		/// check it show isClickedMessage as a toast instead of acting.
		/// </summary>
		bool isClicked;
		/// <summary>
		/// The delete and visibility handlers overwrite this text before calling ChangeAdAsync, and
		/// it is not reset afterwards.
		/// </summary>
		string isClickedMessage = "Please wait...";

		/// <summary>
		/// InitializeComponent must run first because it creates pullToRefresh and every other
		/// control used below. LoadAds then shows the cached list at once, and OnAppearing fetches
		/// a fresh copy.
		/// </summary>
		public Calendar_Simple()
		{
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			vm = new CalendarSimpleVM();
			BindingContext = vm;
			pullToRefresh.Refreshing += PullToRefresh_Refreshing;
			RefreshList = (sender, e) => GetUserAdsAsync();
			LoadAds(App.CalendarAdList);
			ShowBanner("Update");
			//MessagingCenter.Subscribe<App, string>(this, "Banner", (sender, arg) => ShowBanner(arg));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			GetUserAdsAsync();
		}

		/// <summary>
		/// Acts only for "Update" with a non-empty stored banner; BannerImage stays hidden until
		/// AdMob fails to load.
		/// </summary>
		private void ShowBanner(string arg)
		{
			if (arg == "Update" && Settings.BannerCurrent != "")
			{
				BannerImage.Source = Settings.BannerCurrent;
			}
		}

		/// <summary>
		/// Wraps the page so the DataTemplate factory delegate can call LoadAdTemplate on this
		/// instance for each row.
		/// </summary>
		private sealed class AdListViewItemTemplate
		{
			internal Calendar_Simple root;

			internal object LoadDataTemplate()
			{
				return root.LoadAdTemplate();
			}
		}

		/// <summary>
		/// Clears and rebuilds the rows on every call, so a reload never duplicates entries.
		/// </summary>
		private void LoadAds(List<Advert> adverts)
		{
			vm.adsListView.Clear();
			foreach (Advert ad in adverts.Where(a => a.Owner))
			{
				// Priority is Expired, then Flagged, then Live, then Hidden, so an ad that is both
				// expired and inactive shows "Status: Expired". OfferEdit compares against this
				// exact text.
				string status = ad.Expired ? "Status: Expired" : ad.Flagged ? "Status: Flagged" : ad.Active ? "Status: Live" : "Status: Hidden";
				// Examples: ImageCnt 4 gives "+3", and 1 or 0 gives "". A null Category gives
				// "badge.png". An empty ThumbUrl falls back to Url.
				vm.adsListView.Add(new Models.Person
				{
					AdID = ad.EncAdvertGuid,
					MessageID = ad.EncAdvertGuid,
					Headline = ad.Headline,
					Description = ad.Description,
					HeadlineTextColor = ad.Host ? "#C90707" : "White",
					HostTravelImage = ad.Host ? "house.png" : "legs.png",
					M4MBadge = (ad.Category ?? "").ToLower() + "badge.png",
					AdImage = string.IsNullOrEmpty(ad.ThumbUrl) ? ad.Url : ad.ThumbUrl,
					ImageLocked = "imagelock.png",
					PhotoCount = ad.ImageCnt > 1 ? "+" + (ad.ImageCnt - 1).ToString() : "",
					IsOnline = ad.IsOnline,
					Owner = ad.Owner,
					IsHidden = !ad.Active,
					HideAdLabelText = !ad.Active,
					HideAdButtonSource = ad.Active ? "cal_day_visibility" : "cal_day_visibility_hid",
					Expired = ad.Expired,
					Flagged = ad.Flagged,
					ExpiryDate = "Expires: " + ad.ExpiryDate.ToLocalTime().ToString("d"),
					FinalAdStatus = status,
					EndOfAdSpacing = 10
				});
			}
			// The tutorial shares the list's grid row and covers it only when no owned ads were
			// added.
			EmptyCalendartut.IsVisible = vm.adsListView.Count == 0;
		}

		/// <summary>
		/// Sends the user GUID to SEARCH_MESSAGE. On ACK it replaces the app-wide cache and stores
		/// the owned-ad count used by the three-ad limit. On any other status or an exception, the
		/// list is left as it was. The spinner always stops because the catch swallows the error.
		/// </summary>
		public async Task GetUserAdsAsync()
		{
			ShowLoading(true);
			JObject json = new JObject { { "encUserGUID", Settings.UserGuid } };
			try
			{
				var results = JsonConvert.DeserializeObject<SearchUserMsgJson>(await HelperMethods.Instance.ServerGetAsync(APIs.SEARCH_MESSAGE, json));
				if (results.Status == "ACK")
				{
					App.CalendarAdList = results.Adverts;
					Settings.AdvertCount = results.Adverts.Count(a => a.Owner);
					LoadAds(App.CalendarAdList);
				}
				else
				{
					Bug("searchmessage Did Not Return ACK");
				}
			}
			catch (Exception ex)
			{
				Bug("searchmessage Failed: " + ex.ToString());
			}
			ShowLoading(false);
		}

		/// <summary>
		/// query is a URL fragment that gets "&amp;aid=" plus the id appended; the id is also sent
		/// in the JSON body. Returns true only on ACK. On success it reloads the list before
		/// returning, so callers' alerts appear after the refresh.
		/// </summary>
		private async Task<bool> ChangeAdAsync(string query, string adId)
		{
			ShowLoading(true);
			isClicked = true;
			JObject json = new JObject { { "encUserGUID", Settings.UserGuid }, { "aid", adId } };
			bool ok = false;
			try
			{
				var result = JsonConvert.DeserializeObject<AdDetailsObject>(await HelperMethods.Instance.ServerGetAsync(query + "&aid=" + adId, json));
				ok = result.Status == "ACK";
			}
			catch (Exception ex)
			{
				Bug("Change Ad Failed: " + ex.ToString());
			}
			isClicked = false;
			ShowLoading(false);
			if (ok)
			{
				await GetUserAdsAsync();
			}
			return ok;
		}

		private void ShowLoading(bool show)
		{
			loadingSpinner.IsRunning = show;
		}

		private void Bug(string msg)
		{
		}

		/// <summary>
		/// Returns true for an expired status whichever button the user picks, which tells the
		/// caller to stop. Any other status returns false without prompting.
		/// </summary>
		private async Task<bool> OfferEdit(string status, string adId)
		{
			if (status != "Status: Expired")
			{
				return false;
			}
			if (await DisplayAlert("This Ad is Expired", "Edit & Repost your Ad for it to become Live again.", "Edit & Repost", "Cancel"))
			{
				await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Edit_Confirm(adId, false, false));
			}
			return true;
		}

		/// <summary>
		/// The 1.5 s delay after the push keeps isClicked set, so quick repeated taps do not open
		/// several pages.
		/// </summary>
		private async void OpenAd(string adId)
		{
			if (isClicked)
			{
				DependencyService.Get<IToast>().Show(isClickedMessage);
				return;
			}
			isClicked = true;
			await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Hide_Confirm(adId));
			await Task.Delay(1500);
			isClicked = false;
		}

		/// <summary>
		/// Expects a View whose first gesture recognizer is a TapGestureRecognizer carrying the
		/// status string; any other sender makes the cast throw.
		/// </summary>
		private static string TapStatus(object sender)
		{
			return ((TapGestureRecognizer)((Xamarin.Forms.View)sender).GestureRecognizers[0]).CommandParameter as string;
		}

		private void PullToRefresh_Refreshing(object sender, EventArgs e)
		{
			// Reset at once so the pull indicator does not wait for the fetch, which runs
			// unawaited.
			pullToRefresh.IsRefreshing = false;
			GetUserAdsAsync();
		}

		private void AdListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem is Models.Person item)
			{
				// Clearing the selection lets the same row be tapped again.
				AdListView.SelectedItem = null;
				OpenAd(item.AdID);
			}
		}

		private void AdListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			Bug("Ad Row Appearing: " + e.ItemIndex);
		}

		private async void MsgListView_UserAd_Clicked(object sender, EventArgs e)
		{
			// The tapped image's ClassId carries the ad id.
			string adId = ((CachedImage)sender).ClassId;
			if (await OfferEdit(TapStatus(sender), adId))
			{
				return;
			}
			if (isClicked)
			{
				DependencyService.Get<IToast>().Show(isClickedMessage);
				return;
			}
			isClicked = true;
			ShowLoading(true);
			try
			{
				// Fetches lookup tables and the ad's details, fills the stats labels and extra
				// stat rows, then shows the first image full screen. An ad with no images throws
				// here and lands in the catch, which shows an error alert.
				var tables = JsonConvert.DeserializeObject<GetTablesObjects>(await HelperMethods.Instance.ServerGetRequestAsync(APIs.GET_TABLES));
				var ad = JsonConvert.DeserializeObject<AdDetailsObject>(await HelperMethods.Instance.ServerGetAsync(APIs.GET_ADVERT + "&aid=" + adId, new JObject { { "encUserGUID", Settings.UserGuid } }));
				HelperMethods.Instance.ShowStats(ad, AgeLabel, HeightLabel, WeightLabel, HelperMethods.Instance.AddStatRows(tables, StatsOverylaySubStatsStacklayout));
				BigPhoto.Source = ad.Images[0].Url;
				BigPicFrameLayout.IsVisible = true;
			}
			catch (Exception ex)
			{
				Bug("Get Ad Failed: " + ex.ToString());
				await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
			}
			ShowLoading(false);
			isClicked = false;
		}

		private async void TravelHostImage_Tapped(object sender, EventArgs e)
		{
			string adId = ((CachedImage)sender).ClassId;
			if (await OfferEdit(TapStatus(sender), adId))
			{
				return;
			}
			Advert ad = App.CalendarAdList.FirstOrDefault(a => a.EncAdvertGuid == adId);
			if (ad == null)
			{
				return;
			}
			// Stored so ChooseLocation_MyLocation_Tapped can recenter on the same radius later.
			Settings.UserAdLat = ad.Lat.ToString();
			Settings.UserAdLon = ad.Lng.ToString();
			Settings.UserAdRadius = ad.Radius;
			var position = new Position(ad.Lat, ad.Lng);
			customMapPreview.Pins.Clear();
			customMapPreview.Circle = new CustomCircleStatic { Position = position, Radius = ad.Radius };
			customMapPreview.Pins.Add(new Pin { Type = PinType.Place, Position = position, Label = ad.Headline, Address = "" });
			customMapPreview.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(Settings.UserAdRadius)));
			// Opacity is zeroed before the overlay becomes visible so the 75 ms fade starts from
			// transparent.
			MapOverlayFramePreviewLayout.Opacity = 0;
			MapOverlayFramePreviewLayout.IsVisible = true;
			await MapOverlayFramePreviewLayout.FadeTo(1, 75);
		}

		private void ChooseLocation_MyLocation_Tapped(object sender, EventArgs e)
		{
			if (customMapPreview.Pins.Count > 0)
			{
				// Recenters on the first pin; does nothing when no ad has been mapped yet.
				customMapPreview.MoveToRegion(MapSpan.FromCenterAndRadius(customMapPreview.Pins[0].Position, Distance.FromMeters(Settings.UserAdRadius)));
			}
		}

		private async void MapOverlayFramePreview_Tapped(object sender, EventArgs e)
		{
			await MapOverlayFramePreviewLayout.FadeTo(0, 75);
			MapOverlayFramePreviewLayout.IsVisible = false;
		}

		private async void DeleteLabel_Clicked(object sender, EventArgs e)
		{
			if (isClicked)
			{
				DependencyService.Get<IToast>().Show(isClickedMessage);
				return;
			}
			if (await DisplayAlert("Delete this Ad?", "Deleting this Ad will also Delete all accompanying Conversations and can not be Undone.", "Yes", "No"))
			{
				isClickedMessage = "Deleting Ad. Please wait...";
				// ClassId carries the ad id; isClicked stays set for the whole request inside
				// ChangeAdAsync.
				if (await ChangeAdAsync(APIs.DELETE_ADVERT, ((CachedImage)sender).ClassId))
				{
					await DisplayAlert("Success", "Your Ad Was Deleted.", "OK");
				}
				else
				{
					await DisplayAlert("Error", "There was an Error Deleting this Ad.", "OK");
				}
			}
		}

		private async void AddHide_Clicked(object sender, EventArgs e)
		{
			if (isClicked)
			{
				DependencyService.Get<IToast>().Show(isClickedMessage);
				return;
			}
			var hideButton = (CachedImage)sender;
			// Looks the row up by the button's ClassId. A missing row or an expired ad stops here.
			Models.Person item = vm.adsListView.FirstOrDefault(p => p.AdID == hideButton.ClassId);
			if (item == null || await OfferEdit(item.FinalAdStatus, item.AdID))
			{
				return;
			}
			string message = item.IsHidden ? "*This will Unhide your Ad. Other people will be able to see it again on the Looking Screen." : "*This will Hide your Ad. No one new will be able to see it until you Unhide it again.";
			if (await DisplayAlert("Change Visibility of this Ad?", message, "Yes", "No"))
			{
				isClickedMessage = "Changing visibility of the Ad. Please wait...";
				// A hidden ad is activated, a visible one deactivated. The result is not checked
				// here; a success reloads the list.
				await ChangeAdAsync(item.IsHidden ? APIs.ACTIVATE_ADVERT : APIs.DEACTIVATE_ADVERT, item.AdID);
			}
		}

		private async void AddEdit_Clicked(object sender, EventArgs e)
		{
			// Unlike the other handlers, a busy tap is ignored silently.
			if (!isClicked)
			{
				isClicked = true;
				await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Edit_Confirm(((CachedImage)sender).ClassId, false, false));
				await Task.Delay(1500);
				isClicked = false;
			}
		}

		private void StatsFrame_Tapped(object sender, EventArgs e)
		{
			// Starts the overlay one grid height below and slides it up over 200 ms. The slide is
			// not awaited, so the button hides immediately.
			StatsOverlayFrameLayout.TranslationY = mainGrid.Height;
			StatsOverlayFrameLayout.IsVisible = true;
			StatsOverlayFrameLayout.TranslateTo(0, 0, 200);
			BigPicViewStatsButton.IsVisible = false;
		}

		private async void StatsOverlayFrame_Tapped(object sender, EventArgs e)
		{
			await StatsOverlayFrameLayout.TranslateTo(0, mainGrid.Height, 200);
			StatsOverlayFrameLayout.IsVisible = false;
			BigPicViewStatsButton.IsVisible = true;
		}

		private async void BigPhotoTapped(object sender, EventArgs e)
		{
			// Resets zoom, then restores opacity to 1 after the fade so the frame is visible the
			// next time it is shown.
			ImageZoom.ResetScaleDetailsPage?.Invoke(this, EventArgs.Empty);
			StatsOverlayFrameLayout.IsVisible = false;
			await BigPicFrameLayout.FadeTo(0, 100);
			BigPicFrameLayout.IsVisible = false;
			BigPicFrameLayout.Opacity = 1;
			BigPhoto.Source = null;
		}

		private void BannerGoToURL(object sender, EventArgs e)
		{
			// "createAd" routes to ad creation; any other non-empty value is opened as a URI.
			if (Settings.BannerCurrentURL == "createAd")
			{
				AdCreationButton_Tapped(sender, e);
			}
			else if (Settings.BannerCurrentURL.Length > 0)
			{
				Launcher.OpenAsync(new Uri(Settings.BannerCurrentURL));
			}
		}

		private void AdMobView_AdsLoaded(object sender, EventArgs e)
		{
			// The AdMob view and BannerImage share grid row 8, so exactly one of them is shown.
			BannerImage.IsVisible = false;
			AdMobView.IsVisible = true;
		}

		private void AdMobView_AdsFailedToLoad(object sender, EventArgs e)
		{
			AdMobView.IsVisible = false;
			BannerImage.IsVisible = true;
		}

		private void AdCreationButton_Tapped(object sender, EventArgs e)
		{
			// Uses the owned-ad count stored by GetUserAdsAsync, so the limit is three ads.
			if (Settings.AdvertCount >= 3)
			{
				DisplayAlert(Constants.ThreeAdsTitle, Constants.ThreeAdsMessage, "Ok");
			}
			else
			{
				Application.Current.MainPage.Navigation.PushAsync(new AdCreation());
			}
		}

		private void TutPostAdShortcut_Tapped(object sender, EventArgs e)
		{
			AdCreationButton_Tapped(sender, e);
		}

		private void TutSearchAdShortcut_Tapped(object sender, EventArgs e)
		{
			LookingLogo_Tapped(sender, e);
		}

		private void CalendarScreenButtonImage_Tapped(object sender, EventArgs e)
		{
			Application.Current.MainPage.Navigation.PushAsync(new Calendar_Month());
		}

		private void UserInbox_Tapped(object sender, EventArgs e)
		{
			Application.Current.MainPage.Navigation.PushAsync(new UserInbox());
		}

		private void LookingLogo_Tapped(object sender, EventArgs e)
		{
			Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing(false));
		}

		private void SettingsButton_Tapped(object sender, EventArgs e)
		{
			Application.Current.MainPage.Navigation.PushAsync(new UserSettings());
		}

		private void Discard_Button_Clicked(object sender, EventArgs e)
		{
			Application.Current.MainPage.Navigation.PopAsync();
		}

		#region Page layout
		/// <summary>
		/// Builds every control in code. In mainGrid, row 1 holds navigation, row 2 the title, row
		/// 3 the expiry notice, row 4 both the list and the tutorial, and row 8 the banner; rows 5
		/// to 7 have zero height. Overlays are added after the list so they draw over it. The
		/// spinner is added last and is input-transparent, so taps pass through it. Scaled bindings
		/// pass parameter strings to the application's "scaleHelper" converter.
		/// </summary>
		private void InitializeComponent()
		{
			var pageColor = Color.FromRgb(30, 19, 19);
			var accentRed = Color.FromRgb(201, 7, 7);
			var panelColor = Color.FromRgb(46, 32, 32);
			var panelBorderColor = Color.FromRgba(156, 136, 136, 77);

			BackgroundColor = pageColor;
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			Resources.Add("colorConverter", new ValueToColorConverter());

			var scaleHelper = (IValueConverter)Application.Current.Resources["scaleHelper"];

			Binding Scaled(string parameter) => new Binding(".", converter: scaleHelper, converterParameter: parameter);

			TapGestureRecognizer Tap(EventHandler handler)
			{
				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tap.Tapped += handler;
				return tap;
			}

			void Place(Xamarin.Forms.View view, int row, int column, int rowSpan = 1, int columnSpan = 1)
			{
				Grid.SetRow(view, row);
				Grid.SetColumn(view, column);
				if (rowSpan != 1)
					Grid.SetRowSpan(view, rowSpan);
				if (columnSpan != 1)
					Grid.SetColumnSpan(view, columnSpan);
			}

			#region Main grid
			BannerSpace = new RowDefinition { Height = 50 };
			mainGrid = new Grid
			{
				BackgroundColor = pageColor,
				HorizontalOptions = LayoutOptions.Fill,
				RowSpacing = 0,
				VerticalOptions = LayoutOptions.Fill,
				RowDefinitions =
				{
					new RowDefinition { Height = 1 },
					new RowDefinition { Height = 50 },
					new RowDefinition { Height = 50 },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = 0 },
					new RowDefinition { Height = 0 },
					new RowDefinition { Height = 0 },
					BannerSpace
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			mainGrid.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled("thickness=0,0,0,0|0,0,0,0"));
			#endregion

			#region Top navigation bar
			var navigationGrid = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition { Height = 2 },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = 2 }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = 50 },
					new ColumnDefinition { Width = 50 },
					new ColumnDefinition { Width = 2 },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 2 },
					new ColumnDefinition { Width = 50 },
					new ColumnDefinition { Width = 50 }
				}
			};
			Place(navigationGrid, 1, 0);

			CachedImage NavigationIcon(string source, Thickness margin, EventHandler tapped)
			{
				var icon = new CachedImage
				{
					Margin = margin,
					DownsampleToViewSize = true,
					LoadingPlaceholder = "black",
					Source = source
				};
				icon.GestureRecognizers.Add(Tap(tapped));
				return icon;
			}

			var settingsIcon = NavigationIcon("gearicon.png", new Thickness(10, 0, 10, 10), SettingsButton_Tapped);
			Place(settingsIcon, 1, 0);
			navigationGrid.Children.Add(settingsIcon);

			calendarIcon = NavigationIcon("calendaricon_on.png", new Thickness(10, 0, 10, 10), CalendarScreenButtonImage_Tapped);
			Place(calendarIcon, 1, 1);
			navigationGrid.Children.Add(calendarIcon);

			var lookingLogo = NavigationIcon("lookinglogo.png", new Thickness(5), LookingLogo_Tapped);
			Place(lookingLogo, 1, 3);
			navigationGrid.Children.Add(lookingLogo);

			LetterIcon = NavigationIcon("letter_menu.png", new Thickness(10, 0, 10, 10), UserInbox_Tapped);
			Place(LetterIcon, 1, 5);
			navigationGrid.Children.Add(LetterIcon);

			var adCreationIcon = NavigationIcon("messages.png", new Thickness(5, 5, 10, 8.5), AdCreationButton_Tapped);
			Place(adCreationIcon, 1, 6);
			navigationGrid.Children.Add(adCreationIcon);

			BoxView RedLine(CornerRadius cornerRadius)
			{
				return new BoxView
				{
					CornerRadius = cornerRadius,
					HeightRequest = 2,
					WidthRequest = 2,
					Color = accentRed
				};
			}

			var line = RedLine(new CornerRadius(0));
			Place(line, 1, 4);
			navigationGrid.Children.Add(line);

			line = RedLine(new CornerRadius(0, 0, 0, 2));
			Place(line, 1, 2, rowSpan: 2);
			navigationGrid.Children.Add(line);

			line = RedLine(new CornerRadius(0));
			Place(line, 2, 0);
			navigationGrid.Children.Add(line);

			line = RedLine(new CornerRadius(0, 0, 0, 2));
			Place(line, 2, 1, columnSpan: 2);
			navigationGrid.Children.Add(line);

			line = RedLine(new CornerRadius(0, 0, 2, 0));
			Place(line, 2, 4);
			navigationGrid.Children.Add(line);

			line = RedLine(new CornerRadius(2, 2, 0, 0));
			Place(line, 0, 2, columnSpan: 3);
			navigationGrid.Children.Add(line);

			line = RedLine(new CornerRadius(0));
			Place(line, 2, 5);
			navigationGrid.Children.Add(line);

			line = RedLine(new CornerRadius(0));
			Place(line, 2, 6);
			navigationGrid.Children.Add(line);

			mainGrid.Children.Add(navigationGrid);
			#endregion

			#region Title bar
			var titleGrid = new Grid
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				ColumnSpacing = 0,
				RowSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition { Height = 8 },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = 8 }
				}
			};
			Place(titleGrid, 2, 0);

			var titleBackArrow = new Image
			{
				Margin = new Thickness(1),
				IsVisible = false,
				Source = "backarrow.png"
			};
			titleBackArrow.GestureRecognizers.Add(Tap(Discard_Button_Clicked));
			Place(titleBackArrow, 1, 0);
			titleGrid.Children.Add(titleBackArrow);

			TitleLabel = new Label
			{
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				Text = "Manage Your Ads",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			TitleLabel.SetBinding(Label.FontSizeProperty, Scaled("fontSize=18"));
			Place(TitleLabel, 1, 0);
			titleGrid.Children.Add(TitleLabel);

			mainGrid.Children.Add(titleGrid);
			#endregion

			#region Expiry notice
			var expiryStack = new StackLayout
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};
			Place(expiryStack, 3, 0);

			expiryStack.Children.Add(new BoxView
			{
				CornerRadius = new CornerRadius(0),
				HeightRequest = 1,
				WidthRequest = 2,
				Color = Color.Gray
			});

			ExpiryDayLabel = new Label
			{
				FontFamily = "SF-UI-Text-Regular",
				FontSize = 16,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "*Ads Expire 90 Days after Posting",
				TextColor = Color.Gray,
				Margin = new Thickness(0, 0, 0, 5),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			expiryStack.Children.Add(ExpiryDayLabel);

			mainGrid.Children.Add(expiryStack);
			#endregion

			#region Ad list with pull to refresh
			var adListGrid = new Grid
			{
				Margin = new Thickness(0),
				BackgroundColor = pageColor,
				RowSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition { Height = 1 },
					new RowDefinition { Height = GridLength.Star }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			Place(adListGrid, 4, 0);

			var topSeparator = new BoxView
			{
				CornerRadius = new CornerRadius(0),
				Margin = new Thickness(0),
				HeightRequest = 1,
				WidthRequest = 2,
				Color = Color.Gray
			};
			Place(topSeparator, 0, 0);
			adListGrid.Children.Add(topSeparator);

			var secondSeparator = new BoxView
			{
				CornerRadius = new CornerRadius(0),
				HeightRequest = 1,
				WidthRequest = 2,
				Color = Color.Gray
			};
			Place(secondSeparator, 0, 0);
			adListGrid.Children.Add(secondSeparator);

			pullToRefresh = new SfPullToRefresh
			{
				Margin = new Thickness(0, -1, 0, 0),
				IsRefreshing = false,
				ProgressBackgroundColor = Color.Transparent,
				ProgressStrokeColor = Color.Transparent,
				ProgressStrokeWidth = 5,
				PullingThreshold = 50,
				RefreshContentHeight = 0,
				RefreshContentWidth = 0,
				TransitionMode = TransitionType.SlideOnTop
			};
			Place(pullToRefresh, 1, 0);

			AdListView = new ListView
			{
				BackgroundColor = Color.Transparent,
				HasUnevenRows = true,
				SeparatorVisibility = SeparatorVisibility.None
			};
			AdListView.SetBinding(ListView.ItemsSourceProperty, "adsListView");
			AdListView.ItemSelected += AdListView_ItemSelected;
			AdListView.ItemAppearing += AdListView_ItemAppearing;
			AdListView.ItemTemplate = new DataTemplate(new AdListViewItemTemplate { root = this }.LoadDataTemplate);

			pullToRefresh.PullableContent = AdListView;
			adListGrid.Children.Add(pullToRefresh);

			mainGrid.Children.Add(adListGrid);
			#endregion

			#region Calendar tutorial
			EmptyCalendartut = new StackLayout
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				BackgroundColor = pageColor,
				HorizontalOptions = LayoutOptions.Fill,
				IsVisible = true,
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				VerticalOptions = LayoutOptions.Fill
			};
			Place(EmptyCalendartut, 4, 0);

			EmptyCalendartut.Children.Add(new BoxView
			{
				Margin = new Thickness(0),
				BackgroundColor = Color.Gray,
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.Fill,
				Color = Color.Gray
			});

			CachedImage TutorialImage(string source, string marginParameter)
			{
				var image = new CachedImage
				{
					Aspect = Aspect.AspectFit,
					BackgroundColor = Color.Transparent,
					DownsampleToViewSize = true,
					HorizontalOptions = LayoutOptions.Fill,
					IsVisible = true,
					Source = source,
					VerticalOptions = LayoutOptions.Fill
				};
				image.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(marginParameter));
				return image;
			}

			EmptyCalendartut.Children.Add(TutorialImage("simCalTut1.png", "thickness=20,40,20,15"));

			var tutorialPostAd = TutorialImage("simCalTut2.png", "thickness=20,0,20,15");
			tutorialPostAd.GestureRecognizers.Add(Tap(TutPostAdShortcut_Tapped));
			EmptyCalendartut.Children.Add(tutorialPostAd);

			var tutorialSearchAd = TutorialImage("simCalTut3.png", "thickness=20,0,20,15");
			tutorialSearchAd.GestureRecognizers.Add(Tap(TutSearchAdShortcut_Tapped));
			EmptyCalendartut.Children.Add(tutorialSearchAd);

			mainGrid.Children.Add(EmptyCalendartut);
			#endregion

			#region Banner and AdMob
			BannerImage = new CachedImage
			{
				Source = "blog",
				IsVisible = false,
				HeightRequest = 50,
				Aspect = Aspect.AspectFit,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			BannerImage.GestureRecognizers.Add(Tap(BannerGoToURL));
			Grid.SetRow(BannerImage, 8);
			mainGrid.Children.Add(BannerImage);

			AdMobView = new MTAdView
			{
				HeightRequest = 50,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			AdMobView.AdsLoaded += AdMobView_AdsLoaded;
			AdMobView.AdsFailedToLoad += AdMobView_AdsFailedToLoad;
			Grid.SetRow(AdMobView, 8);
			mainGrid.Children.Add(AdMobView);
			#endregion

			#region Full screen picture
			BigPicFrameLayout = new Frame
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				BackgroundColor = Color.Black,
				BorderColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Place(BigPicFrameLayout, 0, 0, rowSpan: 9);

			var bigPicTopRow = new RowDefinition();
			bigPicTopRow.SetBinding(RowDefinition.HeightProperty, Scaled("height=30"));
			var bigPicCloseColumn = new ColumnDefinition();
			bigPicCloseColumn.SetBinding(ColumnDefinition.WidthProperty, Scaled("width=30"));

			var bigPicGrid = new Grid
			{
				RowDefinitions =
				{
					bigPicTopRow,
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = 60 }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					bigPicCloseColumn
				}
			};

			ZoomContent = new ImageZoom();
			ZoomContent.SetValue(ImageZoom.PageUsingProperty, "Calendar_Simple");
			Place(ZoomContent, 0, 0, rowSpan: 3, columnSpan: 2);

			BigPhoto = new CachedImage
			{
				ClassId = "BigPhoto",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Source = "black.png",
				BackgroundColor = Color.Black,
				Aspect = Aspect.AspectFit,
				LoadingPlaceholder = "black.png",
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Place(BigPhoto, 0, 0, rowSpan: 3, columnSpan: 2);
			ZoomContent.Content = BigPhoto;
			bigPicGrid.Children.Add(ZoomContent);

			var bigPicClose = new CachedImage
			{
				DownsampleToViewSize = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LoadingPlaceholder = "black",
				Source = "redx.png",
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			bigPicClose.GestureRecognizers.Add(Tap(BigPhotoTapped));
			Place(bigPicClose, 0, 1);
			bigPicGrid.Children.Add(bigPicClose);

			BigPicViewStatsButton = new Label
			{
				HorizontalOptions = LayoutOptions.Fill,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "View Stats",
				TextColor = Color.Red,
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center
			};
			BigPicViewStatsButton.GestureRecognizers.Add(Tap(StatsFrame_Tapped));
			Place(BigPicViewStatsButton, 2, 0, columnSpan: 2);
			bigPicGrid.Children.Add(BigPicViewStatsButton);

			BigPicFrameLayout.Content = bigPicGrid;
			mainGrid.Children.Add(BigPicFrameLayout);
			#endregion

			#region Map overlay
			MapOverlayFramePreviewLayout = new Frame
			{
				Margin = new Thickness(0),
				Padding = new Thickness(3),
				BackgroundColor = panelColor,
				BorderColor = panelBorderColor,
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			MapOverlayFramePreviewLayout.GestureRecognizers.Add(Tap(MapOverlayFramePreview_Tapped));
			Place(MapOverlayFramePreviewLayout, 2, 0, rowSpan: 7);

			var mapOverlayStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

			var mapHeaderGrid = new Grid
			{
				MinimumHeightRequest = 90,
				ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
				RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
			};

			var hideMapLabel = new Label
			{
				FontFamily = "SF-UI-Text-Regular",
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Center,
				Text = "Hide Map",
				TextColor = Color.Red
			};
			Place(hideMapLabel, 0, 0);
			mapHeaderGrid.Children.Add(hideMapLabel);

			var mapBackArrow = new CachedImage
			{
				Margin = new Thickness(2),
				DownsampleToViewSize = true,
				IsVisible = false,
				Source = "backarrow.png"
			};
			mapBackArrow.GestureRecognizers.Add(Tap(Discard_Button_Clicked));
			Place(mapBackArrow, 0, 0);
			mapHeaderGrid.Children.Add(mapBackArrow);

			mapOverlayStack.Children.Add(mapHeaderGrid);

			var mapGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
				RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
			};

			customMapPreview = new CustomMapUnMove
			{
				HasScrollEnabled = true,
				HasZoomEnabled = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				MapType = MapType.Street,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Place(customMapPreview, 0, 0);
			mapGrid.Children.Add(customMapPreview);

			var myLocationButton = new Image
			{
				Margin = new Thickness(0, 5, 5, 100),
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.End,
				Source = "map_return",
				VerticalOptions = LayoutOptions.Start
			};
			myLocationButton.GestureRecognizers.Add(Tap(ChooseLocation_MyLocation_Tapped));
			Place(myLocationButton, 0, 0);
			mapGrid.Children.Add(myLocationButton);

			mapOverlayStack.Children.Add(mapGrid);

			MapOverlayFramePreviewLayout.Content = mapOverlayStack;
			mainGrid.Children.Add(MapOverlayFramePreviewLayout);
			#endregion

			#region Stats overlay
			StatsOverlayFrameLayout = new Frame
			{
				Margin = new Thickness(20, 40, 20, 60),
				Padding = new Thickness(3),
				BackgroundColor = panelColor,
				BorderColor = panelBorderColor,
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			StatsOverlayFrameLayout.GestureRecognizers.Add(Tap(StatsOverlayFrame_Tapped));
			Place(StatsOverlayFrameLayout, 2, 0, rowSpan: 4);

			var statsOverlayStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

			var statsHeaderGrid = new Grid
			{
				MinimumHeightRequest = 90,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = 20 },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 20 }
				},
				RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
			};

			var hideStatsLabel = new Label
			{
				FontFamily = "SF-UI-Text-Regular",
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Center,
				Text = "Hide Stats",
				TextColor = Color.Red
			};
			Place(hideStatsLabel, 0, 1);
			statsHeaderGrid.Children.Add(hideStatsLabel);

			var statsBackArrow = new CachedImage
			{
				Margin = new Thickness(2),
				DownsampleToViewSize = true,
				IsVisible = false,
				LoadingPlaceholder = "black",
				Source = "backarrow.png"
			};
			statsBackArrow.GestureRecognizers.Add(Tap(Discard_Button_Clicked));
			Place(statsBackArrow, 0, 0);
			statsHeaderGrid.Children.Add(statsBackArrow);

			statsOverlayStack.Children.Add(statsHeaderGrid);

			var statsScroll = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			var statsList = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

			Frame StatRow(string caption, Label valueLabel)
			{
				var rowStack = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Horizontal
				};
				rowStack.Children.Add(new Label
				{
					FontSize = 14,
					HorizontalOptions = LayoutOptions.Start,
					Text = caption,
					TextColor = Color.Gray
				});
				rowStack.Children.Add(valueLabel);

				return new Frame
				{
					Margin = new Thickness(0),
					Padding = new Thickness(3),
					BackgroundColor = panelColor,
					BorderColor = panelBorderColor,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Content = rowStack
				};
			}

			Label StatValue()
			{
				return new Label
				{
					FontSize = 14,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.End,
					Text = ""
				};
			}

			AgeLabel = StatValue();
			statsList.Children.Add(StatRow("Age", AgeLabel));

			HeightLabel = StatValue();
			statsList.Children.Add(StatRow("Height", HeightLabel));

			WeightLabel = StatValue();
			statsList.Children.Add(StatRow("Weight", WeightLabel));

			StatsOverylaySubStatsStacklayout = new StackLayout();
			statsList.Children.Add(StatsOverylaySubStatsStacklayout);

			statsScroll.Content = statsList;
			statsOverlayStack.Children.Add(statsScroll);

			StatsOverlayFrameLayout.Content = statsOverlayStack;
			mainGrid.Children.Add(StatsOverlayFrameLayout);
			#endregion

			#region Loading spinner
			loadingSpinner = new ActivityIndicator
			{
				InputTransparent = true,
				Scale = 0.15,
				Color = accentRed,
				Margin = new Thickness(0, 0, 0, 50)
			};
			Place(loadingSpinner, 0, 0, rowSpan: 7);
			mainGrid.Children.Add(loadingSpinner);
			#endregion

			Content = mainGrid;
		}
		#endregion
    }
}
