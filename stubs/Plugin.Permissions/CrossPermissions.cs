// Stand-in for the Plugin.Permissions package (not served here): a device on which a permission
// is granted once it has been requested. Requests are reported as device actions.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new DevicePermissions();

        /// <summary>
        /// Every request is granted at once, with no prompt. A permission never requested reads
        /// Unknown, while the plugin asks the user and reports the real status, Denied included.
        /// </summary>
        sealed class DevicePermissions : IPermissions
        {
            readonly HashSet<Permission> granted = new HashSet<Permission>();

            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                lock (granted)
                    return Task.FromResult(granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Unknown);
            }

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var results = new Dictionary<Permission, PermissionStatus>();
                lock (granted)
                {
                    foreach (var permission in permissions)
                    {
                        Trace.WriteLine("request permission " + permission, "Device");
                        granted.Add(permission);
                        results[permission] = PermissionStatus.Granted;
                    }
                }
                return Task.FromResult(results);
            }
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Storage
    }

    public enum PermissionStatus
    {
        Unknown,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}
