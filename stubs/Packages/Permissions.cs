// Stand-in for Plugin.Permissions: a phone on which the user allows storage when asked. Until it has been
// asked for, its status is Unknown; once requested, it is Granted.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
	public enum Permission { Storage }

	public enum PermissionStatus { Unknown, Denied, Granted }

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
		public static IPermissions Current { get; } = new AllowingPermissions();
	}

	class AllowingPermissions : IPermissions
	{
		readonly HashSet<Permission> granted = new HashSet<Permission>();

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
			Task.FromResult(granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Unknown);

		public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
		{
			var results = new Dictionary<Permission, PermissionStatus>();
			foreach (var permission in permissions)
			{
				granted.Add(permission);
				results[permission] = PermissionStatus.Granted;
			}
			return Task.FromResult(results);
		}
	}
}
