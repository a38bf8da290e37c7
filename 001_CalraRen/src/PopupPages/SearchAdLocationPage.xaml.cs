/*
 * Shows a full-screen popup map where the user picks a location for ad searching. Show positions
 * the map, pushes the popup, fades it in and then waits on a TaskCompletionSource; the Search
 * Location button completes it with true. InitializeComponent builds the layout in code, including
 * a tutorial overlay that the OK button hides. Settings.MapSearchMode stays true while Show waits.
 */
namespace CalraRen.PopupPages
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Maps;

    using Rg.Plugins.Popup.Extensions;
    using Rg.Plugins.Popup.Pages;
    using FFImageLoading.Forms;
    using LeoJHarris.FormsPlugin.Abstractions;
    using CalraRen.Helper;

    public partial class SearchAdLocationPage : PopupPage
    {
        Frame MapOverlayFrameLayout;
        Label filterLabel;
        BoxView bgBoxview1;
        CustomMap customMap;
        Image roosterLogo;
        Frame searchLocationEntry;
        EnhancedEntry searchText;
        ListView predictionsListView;
        BoxView bgBoxview2;
        Image tutMapImageLogo;
        Image tutMapImage;
        StackLayout checkBoxStack;
        Image tutMapLabel;
        Image TutCheckBox;
        Button tutButton;
        BoxView bgBoxview3;
        /// <summary>
        /// Each Show call creates a new instance, and the handlers complete whichever instance is
        /// current.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        public SearchAdLocationPage()
        {
            InitializeComponent();
        }

        public async Task<bool> Show(double zoom)
        {
            _tcs = new TaskCompletionSource<bool>();
            Settings.MapSearchMode = true;
            // Show falls back to ShowLastLocation_Tapped when zoom is 0 or less or the custom
            // location is off. For example, a zoom of 500 centers the map on
            // currentLat/currentLong with a 500 m radius.
            if (Settings.AdSearchUseCustomLoc && zoom > 0)
            {
                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Constants.currentLat, Constants.currentLong), Distance.FromMeters(zoom)));
            }
            else
            {
                ShowLastLocation_Tapped(this, EventArgs.Empty);
            }
            await Navigation.PushPopupAsync(this);
            // The overlay starts at Opacity 0, so it stays invisible until this 250 ms fade.
            await MapOverlayFrameLayout.FadeTo(1, 250);
            bool willSearch = await _tcs.Task;
            Settings.MapSearchMode = false;
            return willSearch;
        }

        private void InitializeComponent()
        {
            IValueConverter scaleHelper = Application.Current.Resources["scaleHelper"] as IValueConverter;

            Color shadeColor = Color.FromRgb(0x2E, 0x20, 0x21);
            Color buttonColor = Color.FromRgb(0xC9, 0x07, 0x07);

            BackgroundColor = Color.Transparent;
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            HasKeyboardOffset = false;

            // Overlay frame
            MapOverlayFrameLayout = new Frame
            {
                Padding = new Thickness(0),
                Opacity = 0,
                BackgroundColor = Color.FromRgb(0x2E, 0x20, 0x20),
                BorderColor = Color.FromRgba(0x9C, 0x88, 0x88, 0x4D),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            MapOverlayFrameLayout.SetBinding(Xamarin.Forms.View.MarginProperty, ScaleBinding(scaleHelper, "thickness=0,0,0,0|0,0,0,0"));

            var overlayMargin = new OnPlatform<Thickness>();
            overlayMargin.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = new Thickness(0, 0, 0, 0) });
            overlayMargin.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0, 0, 0, 0) });
            MapOverlayFrameLayout.Margin = overlayMargin;

            var outerGrid = new Grid();

            var mainGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var headerRow = new RowDefinition();
            headerRow.SetBinding(RowDefinition.HeightProperty, ScaleBinding(scaleHelper, "fontSize=20"));
            mainGrid.RowDefinitions.Add(headerRow);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            var footerRow = new RowDefinition();
            footerRow.SetBinding(RowDefinition.HeightProperty, ScaleBinding(scaleHelper, "height=50"));
            mainGrid.RowDefinitions.Add(footerRow);

            // Header
            var headerGrid = new Grid();

            filterLabel = new Label
            {
                FontFamily = Constants.SF_UI_TEXT_REGULAR,
                Text = "",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            filterLabel.SetBinding(Label.FontSizeProperty, ScaleBinding(scaleHelper, "fontSize=12"));
            headerGrid.Children.Add(filterLabel);

            bgBoxview1 = new BoxView { Color = shadeColor, Opacity = 0.45 };
            headerGrid.Children.Add(bgBoxview1);

            mainGrid.Children.Add(headerGrid, 0, 0);

            // Map area
            var mapGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mapGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mapGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            customMap = new CustomMap
            {
                HasScrollEnabled = true,
                HasZoomEnabled = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MapType = MapType.Street,
                IsShowingUser = false,
                ClassId = "SearchAdLocation",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mapGrid.Children.Add(customMap, 0, 0);

            roosterLogo = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = "custom_pin",
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center
            };
            roosterLogo.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding(scaleHelper, "height=75"));
            mapGrid.Children.Add(roosterLogo, 0, 0);

            // Search box
            searchLocationEntry = new Frame
            {
                IsVisible = true,
                Margin = new Thickness(10, 5, 10, 0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                BorderColor = Color.FromRgba(0, 0, 0, 0x30),
                VerticalOptions = LayoutOptions.Start
            };

            var searchGrid = new Grid { ColumnSpacing = 0 };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var searchGlass = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(10),
                DownsampleToViewSize = true,
                LoadingPlaceholder = "black",
                Source = "search_glass.png",
                VerticalOptions = LayoutOptions.Center
            };
            searchGrid.Children.Add(searchGlass, 0, 0);

            searchText = new EnhancedEntry
            {
                TextColor = Color.Black,
                Placeholder = "Enter Address",
                VerticalOptions = LayoutOptions.Center
            };
            searchText.TextChanged += GetAddressPredictionsProxy;
            searchText.Unfocused += SearchText_Unfocused;
            searchGrid.Children.Add(searchText, 1, 0);

            var myLocationImage = new Image
            {
                Margin = new Thickness(5),
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.End,
                Source = "map_return",
                VerticalOptions = LayoutOptions.Start
            };
            var myLocationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            myLocationTap.Tapped += ChooseLocation_MyLocation_Tapped;
            myLocationImage.GestureRecognizers.Add(myLocationTap);
            searchGrid.Children.Add(myLocationImage, 2, 0);

            searchLocationEntry.Content = searchGrid;
            mapGrid.Children.Add(searchLocationEntry, 0, 0);

            // Address predictions
            predictionsListView = new ListView
            {
                Margin = new Thickness(5, 80, 5, 5),
                BackgroundColor = Color.White,
                IsVisible = false,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            predictionsListView.ItemSelected += predictionsListView_ItemSelected;
            mapGrid.Children.Add(predictionsListView, 0, 0);

            // Tutorial overlay
            bgBoxview2 = new BoxView { Color = shadeColor, Opacity = 0.45 };
            mapGrid.Children.Add(bgBoxview2);

            tutMapImageLogo = new Image
            {
                Source = "MapSearchLogo",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit
            };
            tutMapImageLogo.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding(scaleHelper, "width=200|200"));
            tutMapImageLogo.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding(scaleHelper, "height=35"));
            tutMapImageLogo.SetBinding(Xamarin.Forms.View.MarginProperty, ScaleBinding(scaleHelper, "thickness=40,60,0,0|38,60,0,10"));
            mapGrid.Children.Add(tutMapImageLogo);

            tutMapImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = "MapTutIcon",
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center
            };
            tutMapImage.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding(scaleHelper, "height=105"));
            mapGrid.Children.Add(tutMapImage, 0, 0);

            checkBoxStack = new StackLayout { VerticalOptions = LayoutOptions.End };
            checkBoxStack.SetBinding(Xamarin.Forms.View.MarginProperty, ScaleBinding(scaleHelper, "thickness=0,0,0,20|0,0,0,20"));

            tutMapLabel = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                Source = "MapSearchTutLabel"
            };
            tutMapLabel.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding(scaleHelper, "width=200|220"));
            tutMapLabel.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding(scaleHelper, "height=100|100"));
            tutMapLabel.SetBinding(Xamarin.Forms.View.MarginProperty, ScaleBinding(scaleHelper, "thickness=35,0,0,0|35,0,0,-10"));
            checkBoxStack.Children.Add(tutMapLabel);

            var checkBoxRow = new StackLayout { Orientation = StackOrientation.Horizontal };

            TutCheckBox = new Image
            {
                Source = "uncheckwhite",
                Aspect = Aspect.AspectFit,
                ClassId = "TutCheckBox"
            };
            TutCheckBox.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding(scaleHelper, "width=20|20"));
            TutCheckBox.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding(scaleHelper, "height=20|20"));
            TutCheckBox.SetBinding(Xamarin.Forms.View.MarginProperty, ScaleBinding(scaleHelper, "thickness=35,0,0,0|35,0,0,0"));
            var checkBoxTap = new TapGestureRecognizer();
            checkBoxTap.Tapped += Checkbox_Tapped;
            checkBoxTap.NumberOfTapsRequired = 1;
            TutCheckBox.GestureRecognizers.Add(checkBoxTap);
            checkBoxRow.Children.Add(TutCheckBox);

            var dontShowLabel = new Label
            {
                FontFamily = "SF-UI-Text-Regular",
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                Text = "Don't show again",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            var dontShowTap = new TapGestureRecognizer();
            dontShowTap.Tapped += DontShowLabel_Tapped;
            dontShowTap.NumberOfTapsRequired = 1;
            dontShowLabel.GestureRecognizers.Add(dontShowTap);
            checkBoxRow.Children.Add(dontShowLabel);

            checkBoxStack.Children.Add(checkBoxRow);

            tutButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = buttonColor,
                BorderRadius = 15,
                FontSize = 14,
                Text = "OK",
                TextColor = Color.White,
                FontFamily = Constants.SF_UI_TEXT_REGULAR
            };
            tutButton.Clicked += tutButton_Clicked;
            tutButton.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding(scaleHelper, "height=40|40"));
            tutButton.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding(scaleHelper, "width=100|100"));
            checkBoxStack.Children.Add(tutButton);

            mapGrid.Children.Add(checkBoxStack);

            mainGrid.Children.Add(mapGrid, 0, 1);

            // Footer buttons
            var footerGrid = new Grid();
            footerGrid.SetBinding(Xamarin.Forms.Layout.PaddingProperty, ScaleBinding(scaleHelper, "thickness=0,10,0,0|0,10,0,0"));
            footerGrid.SetBinding(VisualElement.MinimumHeightRequestProperty, ScaleBinding(scaleHelper, "height=50"));
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var clearButton = new Button
            {
                Margin = new Thickness(20, 0, 20, 0),
                BackgroundColor = buttonColor,
                BorderRadius = 15,
                FontFamily = "SF-UI-Text-Regular",
                FontSize = 14,
                Text = "Clear Location",
                TextColor = Color.White
            };
            clearButton.Clicked += ClearSearchLocationButton_Tapped;
            footerGrid.Children.Add(clearButton, 0, 0);

            var searchButton = new Button
            {
                Margin = new Thickness(20, 0, 20, 0),
                BackgroundColor = buttonColor,
                BorderRadius = 15,
                FontFamily = "SF-UI-Text-Regular",
                FontSize = 14,
                Text = "Search Location",
                TextColor = Color.White
            };
            searchButton.Clicked += SearchLocationButton_Tapped;
            footerGrid.Children.Add(searchButton, 1, 0);

            bgBoxview3 = new BoxView { Color = shadeColor, Opacity = 0.45 };
            Grid.SetColumnSpan(bgBoxview3, 2);
            footerGrid.Children.Add(bgBoxview3);

            mainGrid.Children.Add(footerGrid, 0, 2);

            outerGrid.Children.Add(mainGrid);
            MapOverlayFrameLayout.Content = outerGrid;
            Content = MapOverlayFrameLayout;
        }

        /// <summary>
        /// The binding path '.' binds to the element's own BindingContext, and the converter gets
        /// the parameter string, such as "height=75", to scale.
        /// </summary>
        static Binding ScaleBinding(IValueConverter scaleHelper, string parameter)
        {
            return new Binding(".", BindingMode.Default, scaleHelper, parameter);
        }

        private void GetAddressPredictionsProxy(object sender, TextChangedEventArgs e)
        {
        }

        private void SearchText_Unfocused(object sender, FocusEventArgs e)
        {
            predictionsListView.IsVisible = false;
        }

        private void predictionsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            predictionsListView.IsVisible = false;
        }

        private void ChooseLocation_MyLocation_Tapped(object sender, EventArgs e)
        {
            ShowLastLocation_Tapped(sender, e);
        }

        private void Checkbox_Tapped(object sender, EventArgs e)
        {
            // The toggle tests whether the source's string contains "uncheckwhite", so
            // "checkwhite" and any other source switch back to "uncheckwhite".
            TutCheckBox.Source = TutCheckBox.Source.ToString().Contains("uncheckwhite") ? "checkwhite" : "uncheckwhite";
        }

        private void DontShowLabel_Tapped(object sender, EventArgs e)
        {
            Checkbox_Tapped(sender, e);
        }

        /// <summary>
        /// This hides the shaded boxes and tutorial images, exposing the map, search box and footer
        /// buttons.
        /// </summary>
        private void tutButton_Clicked(object sender, EventArgs e)
        {
            bgBoxview1.IsVisible = false;
            bgBoxview2.IsVisible = false;
            bgBoxview3.IsVisible = false;
            tutMapImageLogo.IsVisible = false;
            tutMapImage.IsVisible = false;
            checkBoxStack.IsVisible = false;
        }

        private void ClearSearchLocationButton_Tapped(object sender, EventArgs e)
        {
            close_Tapped(sender, e);
        }

        private void SearchLocationButton_Tapped(object sender, EventArgs e)
        {
            // The ?. and TrySetResult make a tap before Show, or a repeated tap, do nothing
            // instead of throwing.
            _tcs?.TrySetResult(true);
        }
    }
}
