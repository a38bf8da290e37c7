// Stand-in for Xamarin.Essentials' app and device facts: version, platform, screen lock, main thread and the launcher.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Always 1.0.0 here, whatever the app's version, and DeviceInfo.Platform is always
        /// Android.
        /// </summary>
        public static string CurrentVersion => "1.0.0";
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// Nothing is opened here; the URI is only written to the console, and TryOpenAsync always
        /// reports success.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            Console.Out.WriteLine("open: " + uri);
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Console.Out.WriteLine("open: " + uri);
            return Task.FromResult(true);
        }
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
