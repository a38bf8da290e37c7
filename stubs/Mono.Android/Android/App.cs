// Stands in for Android.App of Mono.Android: activities, the application context and the instrumentation that drives their lifecycle.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }
    }

    /// <summary>
    /// Finish here only raises IsFinishing and no OnPause or OnStop follows, unlike Android, where
    /// finishing an activity runs the rest of its lifecycle.
    /// </summary>
    public class Activity : ContextWrapper
    {
        public Activity()
        {
            Window = new Window();
        }

        public Window Window { get; }

        public Intent Intent { get; set; }

        public int ThemeResId { get; private set; }

        public bool IsFinishing { get; private set; }

        public void SetTheme(int resId)
        {
            ThemeResId = resId;
        }

        public virtual void Finish()
        {
            IsFinishing = true;
        }

        /// <summary>
        /// OnCreate puts the activity itself into the static Application.Context, whereas
        /// Mono.Android's Application.Context is the application context.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application.Context = this;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnStart(Activity activity) => activity.PerformStart();
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public void CallActivityOnStop(Activity activity) => activity.PerformStop();
        public void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.PerformNewIntent(intent);
    }
}
