/*
 * Shows IToast messages as long Android toasts, registered so Xamarin.Forms DependencyService
 * returns this class on Android.
 */
using Android.Widget;
using CalraRen.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(CalraRen.Droid.ToastImplementation))]
namespace CalraRen.Droid
{
    public class ToastImplementation : IToast
    {
        public void Show(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }
    }
}
