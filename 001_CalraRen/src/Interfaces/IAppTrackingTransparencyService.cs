/*
 * Lets shared code check and request tracking permission through a platform implementation;
 * RequestAsync reports the result to a callback.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CalraRen.Interfaces
{
    public interface IAppTrackingTransparencyService
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task RequestAsync(Action<PermissionStatus> completion);
    }
}
