// Stand-in for the Plugin.Permissions package (namespaces Plugin.Permissions, Plugin.Permissions.Abstractions),
// which no package registry here serves. Every permission is granted, except those named (comma-separated)
// in the environment variable BRAVATEC_DENY_PERMISSIONS (e.g. "Camera,Storage"), which are denied.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    #region Enums
    /// <summary>
    /// What the app asks leave to use.
    /// </summary>
    public enum Permission
    {
        /// <summary>The camera.</summary>
        Camera,
        /// <summary>The photo library.</summary>
        Photos,
        /// <summary>The phone's storage.</summary>
        Storage
    }

    /// <summary>
    /// Whether a permission is held.
    /// </summary>
    public enum PermissionStatus
    {
        /// <summary>Not known yet.</summary>
        Unknown,
        /// <summary>The user refused it.</summary>
        Denied,
        /// <summary>The user allowed it.</summary>
        Granted
    }
    #endregion

    /// <summary>
    /// Checks and requests permissions.
    /// </summary>
    public interface IPermissions
    {
        /// <summary>The status of a permission.</summary>
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        /// <summary>Whether the app should explain why it needs the permission before asking.</summary>
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        /// <summary>Asks for the permissions; the status of each one asked for.</summary>
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    /// <summary>
    /// Gives the permissions checker.
    /// </summary>
    public static class CrossPermissions
    {
        /// <summary>
        /// The permissions checker.
        /// </summary>
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    /// <summary>
    /// Grants every permission not named in BRAVATEC_DENY_PERMISSIONS.
    /// </summary>
    internal sealed class PermissionsImplementation : IPermissions
    {
        #region Settings
        /// <summary>
        /// Granted, or Denied when the permission is named in BRAVATEC_DENY_PERMISSIONS.
        /// </summary>
        private static PermissionStatus StatusOf(Permission permission)
        {
            string s_Denied = Environment.GetEnvironmentVariable("BRAVATEC_DENY_PERMISSIONS") ?? string.Empty;
            bool b_Denied = s_Denied.Split(',').Any(s => string.Equals(s.Trim(), permission.ToString(), StringComparison.OrdinalIgnoreCase));
            return b_Denied ? PermissionStatus.Denied : PermissionStatus.Granted;
        }
        #endregion

        #region IPermissions
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(StatusOf(permission));
        }

        /// <summary>
        /// True for a denied permission, as on a phone where the user refused it before.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(StatusOf(permission) == PermissionStatus.Denied);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            Dictionary<Permission, PermissionStatus> d_Results = new Dictionary<Permission, PermissionStatus>();
            foreach (Permission permission in permissions)
            {
                d_Results[permission] = StatusOf(permission);
            }
            return Task.FromResult(d_Results);
        }
        #endregion
    }
}
