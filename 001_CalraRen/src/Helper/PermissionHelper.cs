/*
 * Returns the permission's current status from CrossPermissions without requesting it, passing the
 * status through unchanged on every platform.
 */
using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace CalraRen.Helper
{
    public class PermissionHelper
    {
        public static async Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.iOS)
            {
                return status;
            }
            return status;
        }
    }
}
