/*
 * Builds the text that describes a display permission, picking one of four localized strings by
 * whether there is an expiration date and a device id. The date is shown as a short date in local
 * time, and when both appear the device id is the first format argument.
 */
using System;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public class DisplayPermission : Permission
	{
		protected override PermissionType Type
		{
			get { return PermissionType.Display; }
		}

		public DisplayPermission(nint permission, nint license)
			: base(permission, license)
		{}

		protected override string CreateDescription()
		{
			string deviceId = GetDeviceId();
			string description = string.Empty;
			if (!ExpirationDate.HasValue)
			{
				if (string.IsNullOrEmpty(deviceId))
				{
					description = Reader.App.GetString("AllowViewing");
				}
				else
				{
					description = string.Format(Reader.App.GetString("AllowViewingOnDevice"), deviceId);
				}
			}
			else				
			{
				if (string.IsNullOrEmpty(deviceId))
				{
					description =
						string.Format(Reader.App.GetString("AllowViewingUntil"), ExpirationDate.Value.ToLocalTime().ToShortDateString());
				}
				else
				{
					description =
						string.Format(Reader.App.GetString("AllowViewingOnDeviceUntil"),
						deviceId, ExpirationDate.Value.ToLocalTime().ToShortDateString());
				}
			}
			return description;
		}
	}
}
