// Stands in for Xamarin.Essentials.DeviceInfo and Permissions (the served package throws off-platform): the
// app runs on the Android host stand-in, so the platform is Android, and this machine has no runtime
// permissions to ask for, so a request is granted as on a phone where the user allowed it.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>A platform the app runs on.</summary>
    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform(nameof(Android));

        public static DevicePlatform iOS { get; } = new DevicePlatform(nameof(iOS));

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.name == right.name;

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => left.name != right.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && other == this;

        public override int GetHashCode() => this.name?.GetHashCode() ?? 0;

        public override string ToString() => this.name;
    }

    /// <summary>Information on the device.</summary>
    public static class DeviceInfo
    {
        /// <summary>Gets the platform of the device.</summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    /// <summary>Status of a permission.</summary>
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    /// <summary>Runtime permissions.</summary>
    public static class Permissions
    {
        /// <summary>A permission.</summary>
        public abstract class BasePermission
        {
        }

        /// <summary>Location while the app is in use.</summary>
        public class LocationWhenInUse : BasePermission
        {
        }

        /// <summary>Asks for the permission.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }
}
