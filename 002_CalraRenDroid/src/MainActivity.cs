/*
 * Starts the Android app. It switches from the splash theme to the main theme, initialises
 * Xamarin.Forms and its plugins, records the screen size in the shared App class, loads the Forms
 * application and sets up Firebase push notifications. Permission results are forwarded to both
 * permission libraries. Notification intents go to the push plugin at launch and whenever the
 * running activity receives a new intent. On devices without Google Play Services, OnCreate throws
 * after the app has loaded.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Forms.Platform;
using LeoJHarris.FormsPlugin.Droid;
using Plugin.CurrentActivity;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using Rg.Plugins.Popup;
using Stormlion.PhotoBrowser.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CalraRen.Droid
{
    /// <summary>
    /// Declared as the launcher with the splash theme and locked to portrait. Listing orientation
    /// and screen-size changes in ConfigurationChanges keeps Android from recreating the activity
    /// on those changes. AdjustPan pans the window for the soft keyboard rather than resizing it.
    /// </summary>
    [Activity(Label = "LookingList", Icon = "@drawable/logo", Theme = "@style/SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Results go to the Plugin.Permissions handler and to Xamarin.Essentials before the base
        /// call, so permission requests made through either library can complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);                  
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {          
            this.Window.SetFlags(WindowManagerFlags.ForceNotFullscreen, WindowManagerFlags.ForceNotFullscreen);

            // Layout resources are assigned before base.OnCreate, which the Forms AppCompat
            // activity uses to inflate the tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Sets Default Theme Color
            SetTheme(Resource.Style.MainTheme);

            // SetTheme runs before base.OnCreate so the main theme replaces the splash theme
            // before any view is created.
            base.OnCreate(savedInstanceState);
            // Forms.Init must come before any Forms page is created, including the one
            // LoadApplication builds.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // Screen size in device-independent units is pixels divided by density; for example,
            // 1080 by 1920 pixels at density 3 gives 360 by 640.
            App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
            App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);

            // Raw pixel height from the system resources, without density scaling.
            App.androidHeightPixels = Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels;

            App.DeviceType = 1;
            App.Version = Android.OS.Build.VERSION.Release;

            // Checks Device Type
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // Phones get a height forced to 16:9 of the width whatever the real height; for
                // example, width 360 gives 640, with integer division dropping any remainder.
                App.ScreenHeight = (16 * App.ScreenWidth) / 9;
                App.adjustedHeight = App.ScreenHeight;
                App.isPhone = true;
            }
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Tablets instead get a width derived from the height at 9:16; for example, height
                // 1280 gives 720. For other idioms isPhone is left unset here.
                App.ScreenWidth = (9 * App.ScreenHeight) / 16;
                App.adjustedWidth = App.ScreenWidth;
                App.isPhone = false;
            }         

            // These plugins are initialised before LoadApplication so the App constructor and
            // first page can use them.
            Popup.Init(this);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            XamForms.Controls.Droid.Calendar.Init();
            EnhancedEntryRenderer.Init(this);
            CachedImageRenderer.Init(true);

            Stormlion.PhotoBrowser.Droid.Platform.Init(this);
            MobileAds.Initialize(this);         
                    
            LoadApplication(new App());
           
            // Handles a notification tap that launched the activity; OnNewIntent does the same for
            // taps while the activity is already running.
            FirebasePushNotificationManager.ProcessIntent(this, Intent,true);

            InitFirebase();

           
            Bundle extras = Intent.Extras;
            if (extras != null)
            {
                var value = extras.GetString("key_1");
            }

            // This check runs after the app has loaded, and the exception then escapes OnCreate.
            if (!IsPlayServiceAvailable())
            {
                throw new System.Exception("This device does not have Google Play Services and cannot receive push notifications.");
            }            
        }

        /// <summary>
        /// Returns true only for a success status; resolvable and unresolvable errors both give
        /// false.
        /// </summary>
        bool IsPlayServiceAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    return false;
                else
                {
                    return false;
                    
                }
            }
            else
            {
                return true;
            }
        }

        private void InitFirebase()
        {
            //Create Notification Chanel
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Android 8 (API 26) and later require a notification channel, so the channel id,
                // name and icons are set before Initialize.
                FirebasePushNotificationManager.DefaultNotificationChannelId = "FirebasePushNotificationChannel";
                FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
                FirebasePushNotificationManager.IconResource = Resource.Drawable.blue_icon_2;
                FirebasePushNotificationManager.LargeIconResource = Resource.Drawable.blue_icon_2;
            }

            FirebasePushNotificationManager.Initialize(this, false, true, true);

            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            CrossFirebasePushNotification.Current.OnTokenRefresh += (source, e) =>
            {
            };

            // Received notifications are only written to the debug output.
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                System.Diagnostics.Debug.WriteLine("Received");
            };

        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            FirebasePushNotificationManager.ProcessIntent(this, intent,true);
        }
    }
}
