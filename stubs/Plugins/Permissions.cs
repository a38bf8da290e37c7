// Stand-in for Plugin.Permissions: every permission is granted, as on a phone where the user has allowed them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera,
        LocationWhenInUse,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }

    public class CameraPermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }

    public class PhotosPermission : BasePermission
    {
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>
        /// Empty here, while the plugin uses these Android results to complete pending permission
        /// requests.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }

        /// <summary>
        /// Always false here, while the plugin asks Android whether a rationale should be shown.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
    }
}
