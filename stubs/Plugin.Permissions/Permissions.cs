// Stands in for Plugin.Permissions (not served). There is no phone to ask: every permission is Granted, unless a
// run sets CrossPermissions.Current to its own IPermissions.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// ShouldShowRequestPermissionRationaleAsync always gives false here. On Android the real
    /// plugin asks the system whether a rationale should be shown.
    /// </summary>
    public enum Permission
    {
        Camera,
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

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; } = new PermissionsImplementation();
    }

    class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(PermissionStatus.Granted);

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(false);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
    }
}
