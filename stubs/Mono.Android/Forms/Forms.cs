// Stands in for Xamarin.Forms' Android platform start (Forms.Init, FormsAppCompatActivity): installs the headless platform and runs the app's lifecycle.
using System;
using System.IO;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static global::Android.Content.Context Context { get; private set; }

        /// <summary>
        /// After the first call only the context and activity change; later activities reuse the
        /// platform set up here.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity;
            AndroidPlatform.Activity = activity;
            if (IsInitialized)
            {
                return;
            }
            var loop = MainThreadLoop.Main;
            Device.PlatformServices = new AndroidPlatformServices(loop, activity);
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // The idiom is always Phone, never worked out from the screen as on a device.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResources>();
            var store = new AndroidPropertiesStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), activity.GetType().Assembly.GetName().Name));
            DependencyService.RegisterSingleton<IDeserializer>(store);
            Dialogs.Subscribe();
            AndroidPlatform.RegisterExportedRenderers();
            loop.Dispatched += AndroidPlatform.Refresh;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool started;

        /// <summary>
        /// These two resource ids are stored but never inflated.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// The application is only recorded; no view is inflated or set as content.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            AndroidPlatform.Application = application;
            Application.SetCurrentApplication(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
            else
            {
                application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }
    }
}
