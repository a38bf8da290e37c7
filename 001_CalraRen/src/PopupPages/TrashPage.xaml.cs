using System;
using System.Collections.Generic;
using CalraRen.Helper;
using CalraRen.Renderers;
using Xamarin.Forms;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System.Linq;

namespace CalraRen.PopupPages
{
    public partial class TrashPage : PopupPage
    {
        public Command HideTrashCommand { get; set; }
        public Command LongPressedCommand { get; private set; }

        private Grid mainGrid;
        private Image trash_header_image;
        private Image trashRestore;
        private Image permaDelete;
        private SfListView TrashListView;
        private Frame dedicatedImageView;
        private Frame sandboxView;
        private Switch environmentSwitch;
        private CustomEntry CodeText;
        private ActivityIndicator loadingSpinner;

        #region Bindable properties 
        public static readonly BindableProperty TrashListProperty = BindableProperty.Create(nameof(trashList), typeof(List<PreviousChat>), typeof(TrashPage), null);
        public List<PreviousChat> trashList
        {
            get
            {
                return (List<PreviousChat>)GetValue(TrashListProperty);
            }
            set
            {
                SetValue(TrashListProperty, value);
            }
        }
        #endregion

        public TrashPage()
        {
            InitializeComponent();

            // Reconnects when the cache reports that the messaging connection dropped.
            MessagingCenter.Subscribe<CacheData, bool>(this, "Sendbird_connection", (sender, connected) => {
                if (!connected)
                {
                    runSBInitAsync();
                }
            });
            // Subscribes before sending so the connection result is not missed.
            MessagingCenter.Send((CacheData)Application.Current.Resources["currentCache"], "Connect_Sendbird");
            // A change in chat count reloads the trash list from application resources.
            MessagingCenter.Subscribe<CacheData, CacheData>(this, "Chat_Count", (sender, cache) =>
            {
                
                setAndRefreshPreviousChats();
            });
            // The switch is on when sandboxBool is false, so on means production and off means
            // sandbox.
            if (!(Boolean)Application.Current.Resources["sandboxBool"])
            {
                environmentSwitch.IsToggled = true;
            }
            setAndRefreshPreviousChats();
        }

        #region Layout
        private void InitializeComponent()
        {
            BackgroundColor = Color.Transparent;

            mainGrid = new Grid
            {
                BackgroundColor = Color.Transparent
            };
            TapGestureRecognizer backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += Hide_Trash_Clicked;
            mainGrid.GestureRecognizers.Add(backgroundTap);

            // Trash list
            Frame trashFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                CornerRadius = 0,
                BorderColor = Color.Gray,
                BackgroundColor = Color.FromHex("#1E1313")
            };
            trashFrame.SetBinding(View.MarginProperty, ScaleBinding("thickness=10,75,10,20|10,100,10,20"));

            Grid trashGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            RowDefinition headerRow = new RowDefinition();
            headerRow.SetBinding(RowDefinition.HeightProperty, ScaleBinding("height=40"));
            trashGrid.RowDefinitions.Add(headerRow);
            trashGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            trashGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            trashGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            trash_header_image = new Image
            {
                Source = "trash_header",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            Grid.SetColumnSpan(trash_header_image, 2);
            trash_header_image.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding("width=150"));
            trash_header_image.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding("height=40"));
            TapGestureRecognizer headerTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            headerTap.Tapped += Hide_Trash_Clicked;
            trash_header_image.GestureRecognizers.Add(headerTap);
            trashGrid.Children.Add(trash_header_image);

            trashRestore = new Image
            {
                IsVisible = false,
                Source = "trash_restore",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(trashRestore, 0);
            Grid.SetColumn(trashRestore, 0);
            trashRestore.SetBinding(View.MarginProperty, ScaleBinding("thickness=5,5,8,5"));
            TapGestureRecognizer restoreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            restoreTap.Tapped += RestoreButton_Tapped;
            trashRestore.GestureRecognizers.Add(restoreTap);
            SwipeGestureRecognizer restoreSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            restoreSwipe.Swiped += SandBoxingMode;
            trashRestore.GestureRecognizers.Add(restoreSwipe);
            trashGrid.Children.Add(trashRestore);

            permaDelete = new Image
            {
                IsVisible = false,
                Source = "trash_permadelete",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(permaDelete, 0);
            Grid.SetColumn(permaDelete, 1);
            permaDelete.SetBinding(View.MarginProperty, ScaleBinding("thickness=8,5,5,5"));
            TapGestureRecognizer deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteTap.Tapped += PermaDelete_Clicked;
            permaDelete.GestureRecognizers.Add(deleteTap);
            SwipeGestureRecognizer deleteSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            deleteSwipe.Swiped += SwipeGestureRecognizer_Swiped;
            permaDelete.GestureRecognizers.Add(deleteSwipe);
            trashGrid.Children.Add(permaDelete);

            BoxView separator = new BoxView
            {
                Color = Color.Gray,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumnSpan(separator, 2);
            separator.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding("height=1"));
            trashGrid.Children.Add(separator);

            TrashListView = new SfListView
            {
                AutoFitMode = AutoFitMode.Height,
                BackgroundColor = Color.Transparent,
                SelectionBackgroundColor = Color.Transparent
            };
            Grid.SetRow(TrashListView, 1);
            Grid.SetColumnSpan(TrashListView, 2);
            TrashListView.SetBinding(SfListView.ItemsSourceProperty, "trashList");
            TrashListView.ItemTapped += TrashListView_ItemTapped;
            TrashListView.ItemAppearing += TrashListView_ItemAppearing;
            TrashListView.SetBinding(View.MarginProperty, ScaleBinding("thickness=0,5,0,0"));
            TrashListView.ItemTemplate = new DataTemplate(CreateTrashItemTemplate);
            trashGrid.Children.Add(TrashListView);

            trashFrame.Content = trashGrid;
            mainGrid.Children.Add(trashFrame);

            // Dedication view
            dedicatedImageView = new Frame
            {
                Padding = new Thickness(0),
                IsVisible = false,
                BackgroundColor = Color.FromHex("#1E1313"),
                CornerRadius = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            StackLayout dedicationLayout = new StackLayout();

            Image closeDedicationImage = new Image
            {
                Source = "redx.png",
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.End,
                ClassId = "DedicationImage"
            };
            closeDedicationImage.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding("width=30"));
            closeDedicationImage.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding("height=30"));
            closeDedicationImage.SetBinding(View.MarginProperty, ScaleBinding("thickness=0,10,0,0|0,25,0,0"));
            TapGestureRecognizer closeDedicationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            closeDedicationTap.Tapped += Hide_Trash_Clicked;
            closeDedicationImage.GestureRecognizers.Add(closeDedicationTap);
            dedicationLayout.Children.Add(closeDedicationImage);

            FFImageLoading.Forms.CachedImage dedicationImage = new FFImageLoading.Forms.CachedImage
            {
                Source = "dedication_pic.png",
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LoadingPlaceholder = "dedication_pic.png"
            };
            dedicationImage.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding("width=300"));
            dedicationImage.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding("height=300"));
            dedicationLayout.Children.Add(dedicationImage);

            dedicatedImageView.Content = dedicationLayout;
            mainGrid.Children.Add(dedicatedImageView);

            // Sandbox view
            sandboxView = new Frame
            {
                Padding = new Thickness(0),
                IsVisible = false,
                BackgroundColor = Color.FromHex("#1E1313"),
                CornerRadius = 0,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid sandboxGrid = new Grid
            {
                BackgroundColor = Color.FromHex("#1E1313")
            };
            sandboxGrid.SetBinding(Layout.PaddingProperty, ScaleBinding("thickness=30,30,20,30"));
            sandboxGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            sandboxGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Image closeSandboxImage = new Image
            {
                Source = "redx.png",
                Aspect = Aspect.AspectFill,
                ClassId = "SandboxMode",
                HorizontalOptions = LayoutOptions.End
            };
            closeSandboxImage.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding("width=30"));
            closeSandboxImage.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding("height=30"));
            closeSandboxImage.SetBinding(View.MarginProperty, ScaleBinding("thickness=0,0,0,0|0,25,0,0"));
            TapGestureRecognizer closeSandboxTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            closeSandboxTap.Tapped += Hide_Trash_Clicked;
            closeSandboxImage.GestureRecognizers.Add(closeSandboxTap);
            sandboxGrid.Children.Add(closeSandboxImage);

            StackLayout sandboxLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(sandboxLayout, 1);
            sandboxLayout.SetBinding(Layout.PaddingProperty, ScaleBinding("thickness=0,0,10,0"));

            Label environmentLabel = new Label
            {
                Text = "Production/Sandbox",
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            };
            environmentLabel.SetBinding(Label.FontSizeProperty, ScaleBinding("fontSize=20"));
            sandboxLayout.Children.Add(environmentLabel);

            environmentSwitch = new Switch
            {
                OnColor = Color.FromHex("#573C3E"),
                ThumbColor = Color.FromHex("#CC2326"),
                HorizontalOptions = LayoutOptions.Center
            };
            environmentSwitch.SetBinding(View.MarginProperty, ScaleBinding("thickness=0,20,0,0"));
            sandboxLayout.Children.Add(environmentSwitch);

            Frame codeFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                BorderColor = Color.Gray,
                IsClippedToBounds = true,
                BackgroundColor = Color.FromHex("#292424")
            };
            codeFrame.SetBinding(Frame.CornerRadiusProperty, ScaleBinding("width=12"));
            codeFrame.SetBinding(View.MarginProperty, ScaleBinding("thickness=0,20,0,0"));

            CodeText = new CustomEntry
            {
                BackgroundColor = Color.FromHex("#292424"),
                FontFamily = "SF-UI-Text-Regular",
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                Placeholder = "Enter PIN",
                PlaceholderColor = Color.Gray,
                ReturnType = ReturnType.Done,
                TextColor = Color.FromHex("#707070"),
                Keyboard = Keyboard.Numeric
            };
            CodeText.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding("height=40"));
            codeFrame.Content = CodeText;
            sandboxLayout.Children.Add(codeFrame);

            Button enterButton = new Button
            {
                Text = "Enter",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.FromHex("#CC2326")
            };
            enterButton.SetBinding(Button.CornerRadiusProperty, ScaleBinding("width=10"));
            enterButton.SetBinding(VisualElement.WidthRequestProperty, ScaleBinding("width=60"));
            enterButton.SetBinding(VisualElement.HeightRequestProperty, ScaleBinding("height=40"));
            enterButton.SetBinding(View.MarginProperty, ScaleBinding("thickness=0,10,0,0"));
            sandboxLayout.Children.Add(enterButton);

            sandboxGrid.Children.Add(sandboxLayout);
            sandboxView.Content = sandboxGrid;
            mainGrid.Children.Add(sandboxView);

            loadingSpinner = new ActivityIndicator
            {
                Scale = 1,
                Color = Color.FromHex("#C90707"),
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            mainGrid.Children.Add(loadingSpinner);

            Content = mainGrid;
        }

        /// <summary>
        /// Every size, margin and font goes through the shared scale converter; a "|" in the
        /// parameter holds a second value chosen by that converter.
        /// </summary>
        private static Binding ScaleBinding(string parameter)
        {
            return new Binding(".", BindingMode.Default, (IValueConverter)Application.Current.Resources["scaleHelper"], parameter);
        }
        #endregion

        private void SandboxTappedCommand(object sender, EventArgs e)
        {
            sandboxView.IsVisible = true;
            dedicatedImageView.IsVisible = false;
        }

        private void DedicationTappedCommand(object sender, EventArgs e)
        {
            sandboxView.IsVisible = false;
            dedicatedImageView.IsVisible = true;
        }

        private void Handle_SandboxSwitch(object sender, EventArgs e)
        {
            CacheData cache = ((CacheData)Application.Current.Resources["currentCache"]);
            // Switch on stores false for sandbox in both the resource and the persisted app
            // setting, keeping the two in step.
            if (environmentSwitch.IsToggled)
            {
                Application.Current.Resources["sandboxBool"] = false;
                GeneralServices.AddUpdateAppSettings("sandbox", false);
            }
            else
            {
                Application.Current.Resources["sandboxBool"] = true;
                GeneralServices.AddUpdateAppSettings("sandbox", true);
            }
            // The app ID is read before disconnecting, so the reconnect uses whatever value the
            // resource holds at this moment.
            string APP_ID = Application.Current.Resources["SendbirdAppID"].ToString();
            // The SDK is disconnected first and then initialised again inside the callback, so the
            // new environment setting is read by a fresh connection.
            Sendbird.DisconnectWithSendbirdSDK(() =>
            {
                Sendbird.InitSendbirdSDK(cache.userDetails.connection_id, APP_ID, (isSuccess) => {
                    MessagingCenter.Send(cache, "SendbirdInitResult", isSuccess);
                });
            });
        }

        private void runSBInitAsync()
        {
            CacheData cache = ((CacheData)Application.Current.Resources["currentCache"]);
            string APP_ID = Application.Current.Resources["SendbirdAppID"].ToString();
            Sendbird.InitSendbirdSDK(cache.userDetails.connection_id, APP_ID, (isSuccess) => {
                MessagingCenter.Send(cache, "SendbirdInitResult", isSuccess);
            });
        }

        public void Hide_Trash_Clicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

        private void RestoreButton_Tapped(object sender, EventArgs e)
        {
            // The spinner is switched on before a synchronous API call and off after it, so the
            // call runs on the UI thread.
            loadingSpinner.IsRunning = true;
            restorePreviousChat();
        }

        private void PermaDelete_Clicked(object sender, EventArgs e)
        {
            loadingSpinner.IsRunning = true;
            permaDeletePreviousChat();
        }

        /// <summary>
        /// Selected items are removed from last to first so the indices still to be visited stay
        /// valid while the collection shrinks.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            permaDelete.IsVisible = false;
            trashRestore.IsVisible = false;
            if (TrashListView.SelectedItems != null)
                for (int i = TrashListView.SelectedItems.Count - 1; i >= 0; i--)
                {
                    var selectedChat = (PreviousChat)TrashListView.SelectedItems[i];
                    selectedChat.SelectionOn = false;
                    this.TrashListView.SelectedItems.Remove(selectedChat);
                }
        }

        /// <summary>
        /// The right swipe on the restore button opens the environment panel and sets the switch
        /// from the user's stored sandbox flag, not from sandboxBool.
        /// </summary>
        private void SandBoxingMode(object sender, SwipedEventArgs e)
        {
            CacheData currentCache = ((CacheData)Application.Current.Resources["currentCache"]);
            if (currentCache.userDetails.sandbox)
            {
                environmentSwitch.IsToggled = true;
            }
            else
            {
                environmentSwitch.IsToggled = false;
            }
            this.sandboxView.IsVisible = true;
            this.dedicatedImageView.IsVisible = false;
        }

        #region OP methods
        private void setAndRefreshPreviousChats()
        {
            // The list is replaced by reference from resources; RefreshView makes the list view
            // redraw even when the same instance is assigned again.
            trashList = (List<PreviousChat>)Application.Current.Resources["trashList"];
            TrashListView.RefreshView();
        }

        private void restorePreviousChat()
        {
            bool retry;
            do
            {
                retry = false;
                CacheData currentCache = ((CacheData)Application.Current.Resources["currentCache"]);
                if (TrashListView.SelectedItems != null)
                {
                
                        // Only the first selected chat is sent per tap; this throws if
                        // SelectedItems is non-null but empty.
                        var selectedChat = (PreviousChat)TrashListView.SelectedItems[0];
                        IxveNexAPI api = new IxveNexAPI();

                        // Declare a parameter collection  
                        List<Param> parameters = new List<Param>();

                        parameters.Add(new Param
                        {
                            Key = "token",
                            Value = getMD5HashOfToken(currentCache.userDetails.token).ToUpper()
                        });
                        parameters.Add(new Param
                        {
                            Key = "restore_chat",
                            Value = Convert.ToString(selectedChat.id)
                        });

                        string jsonResult = api.CallAPI("app/inbox", parameters);
                        // Deserialization is skipped when the call returned null, so serResult is
                        // only read inside the non-null branch below.
                        var serResult = jsonResult != null ? JsonConvert.DeserializeObject<PreviousChatComm>(jsonResult) : null;

                        if (jsonResult != null) // check if json returned
                        {
                            // On an expired session the loop resends the same request, reading the
                            // cache again each pass, with no retry limit; it only ends once the
                            // server answers without that error.
                            if (serResult.error == "session_expired")
                            {
                                retry = true;
                                continue;
                            }
                            if (serResult.success == true)
                            {
                                selectedChat.SelectionOn = false;
                                this.TrashListView.SelectedItems.Remove(selectedChat);
                                // The restored chat is broadcast so other views can put it back
                                // among the previous chats.
                                MessagingCenter.Send(currentCache, "AddPreviousChat", selectedChat);

                                // The shared trash list in application resources is the source for
                                // this page, so the restored chat is removed there by id, not by
                                // reference.
                                var matchedFiltered = ((List<PreviousChat>)Application.Current.Resources["trashList"]).Where(x => x.id == selectedChat.id).FirstOrDefault();
                                if (matchedFiltered != null)
                                {
                                    ((List<PreviousChat>)Application.Current.Resources["trashList"]).Remove(matchedFiltered);
                                }

                                // Closing the popup once the shared list is empty keeps an empty
                                // trash view from staying open.
                                if (((List<PreviousChat>)Application.Current.Resources["trashList"]).Count == 0)
                                {
                                    Hide_Trash_Clicked(null, null);
                                }
                            }
                            else
                                DependencyService.Get<IIxveNexServices>().ShowToast("Error Unmatching, please try again.");
                        }
                        else
                        {
                            DependencyService.Get<IIxveNexServices>().ShowToast("check connection, please try again.");
                        }
                
                }
            } while (retry);
            loadingSpinner.IsRunning = false;
            
        }

        private void permaDeletePreviousChat()
        {
            bool retry;
            do
            {
                retry = false;
                CacheData currentCache = ((CacheData)Application.Current.Resources["currentCache"]);
                if (TrashListView.SelectedItems != null)
                {

                    var selectedChat = (PreviousChat)TrashListView.SelectedItems[0];
                    IxveNexAPI api = new IxveNexAPI();

                    // Declare a parameter collection  
                    List<Param> parameters = new List<Param>();

                    parameters.Add(new Param
                    {
                        Key = "token",
                        Value = getMD5HashOfToken(currentCache.userDetails.token).ToUpper()
                    });
                    parameters.Add(new Param
                    {
                        Key = "perma_delete_chat",
                        Value = Convert.ToString(selectedChat.id)
                    });

                    string jsonResult = api.CallAPI("app/inbox", parameters);
                    var serResult = jsonResult != null ? JsonConvert.DeserializeObject<PreviousChatComm>(jsonResult) : null;

                    if (jsonResult != null) // check if json returned
                    {
                        // Same unbounded resend on an expired session as in the restore path.
                        if (serResult.error == "session_expired")
                        {
                            retry = true;
                            continue;
                        }
                        if (serResult.success == true)
                        {
                            selectedChat.SelectionOn = false;
                            this.TrashListView.SelectedItems.Remove(selectedChat);
                            // The same "AddPreviousChat" message is sent here as on restore.
                            MessagingCenter.Send(currentCache, "AddPreviousChat", selectedChat);

                            var matchedFiltered = ((List<PreviousChat>)Application.Current.Resources["trashList"]).Where(x => x.id == selectedChat.id).FirstOrDefault();
                            if (matchedFiltered != null)
                            {
                                ((List<PreviousChat>)Application.Current.Resources["trashList"]).Remove(matchedFiltered);
                            }

                            if (((List<PreviousChat>)Application.Current.Resources["trashList"]).Count == 0)
                            {
                                Hide_Trash_Clicked(null, null);
                            }

                            // Both flags are cleared on the first chat the server returned; this
                            // throws if the response carries no chats.
                            serResult.chats[0].SelectionOn = false;
                            serResult.chats[0].is_swiped = false;
                        }
                        else
                            DependencyService.Get<IIxveNexServices>().ShowToast("Error Unmatching, please try again.");
                    }
                    else
                    {
                        DependencyService.Get<IIxveNexServices>().ShowToast("check connection, please try again.");
                    }
                }
            } while (retry);
            loadingSpinner.IsRunning = false;
        }

        private static String getMD5HashOfToken(String user_token)
        {
            PCLCrypto.HashAlgorithmProvider md5 = PCLCrypto.WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(PCLCrypto.HashAlgorithm.Md5);
            // The digest is taken over the ASCII bytes of the token, so the backend must hash the
            // same bytes to match.
            byte[] md5Hashed = md5.HashData(convertToByteArray(user_token));
            String md5String = getStringOf(md5Hashed);
            return md5String;
        }

        private static byte[] convertToByteArray(string str)
        {
            // ASCII encoding turns any non-ASCII character in the token into '?', so two tokens
            // that differ only there hash to the same value.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        private static String getStringOf(byte[] arr)
        {
            // Produces lowercase hex with no separators, 32 characters for a 16-byte MD5 digest;
            // callers uppercase it again before sending.
            return System.BitConverter.ToString(arr).Replace("-", "").ToLower();
        }
        #endregion

        /// <summary>
        /// Tapping only flips the chat's own SelectionOn flag; the list's selection is left to the
        /// list view.
        /// </summary>
        private void TrashListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            PreviousChat prevChat = (PreviousChat)e.ItemData;
            if (prevChat.SelectionOn)
            {
                prevChat.SelectionOn = false;
            }
            else
            {
                prevChat.SelectionOn = true;
            }
        }

        private void TrashListView_ItemAppearing(object sender, Syncfusion.ListView.XForms.ItemAppearingEventArgs e)
        {

            // The action buttons are hidden while nothing is selected, so restore and delete only
            // appear with a selection.
            if (TrashListView.SelectedItems == null || TrashListView.SelectedItems.Count == 0)
            {
                permaDelete.IsVisible = false;
                trashRestore.IsVisible = false;
            }
        }
    }
}
