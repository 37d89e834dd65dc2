// Stands in for Xamarin.Essentials Permissions and Connectivity: the phone has granted location and is online.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Granted }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() { return Task.FromResult(PermissionStatus.Granted); }
            /// <summary>
            /// Asking shows no prompt and repeats the check, so every request gives Granted.
            /// </summary>
            public virtual Task<PermissionStatus> RequestAsync() { return CheckStatusAsync(); }
        }

        public class LocationWhenInUse : BasePermission { }
    }

    public enum NetworkAccess { Unknown, None, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}
