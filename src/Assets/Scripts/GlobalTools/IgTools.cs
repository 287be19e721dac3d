/*
 * Produces identifiers: a fresh GUID, or its 32 hex digits with the hyphens removed.
 */
using UnityEngine;
using System;

public static class IgTools {
	#region --INTERFACES--
	public static string CreateUid() {
		try {
			var guid = CreateGuid();
			return guid.ToString().Replace("-", string.Empty);
		} catch (Exception) {
			// If creating the GUID throws, the id is built instead from device model, type, OS,
			// name and the current UTC time, then Base64-encoded, so its format differs from the
			// hex form.
			var toBase64 = UnityEngine.SystemInfo.deviceModel.ToString() + " " + UnityEngine.SystemInfo.deviceType.ToString() + " " + UnityEngine.SystemInfo.operatingSystem.ToString() + " " +
			                UnityEngine.SystemInfo.deviceName.ToString() + " " + DateTime.UtcNow.ToString();
			toBase64 = Convert.ToBase64String(toBase64.ToBytesArray());
			return toBase64;
		}
	}

	//--------------------------------------------------
	public static System.Guid CreateGuid() {
		return System.Guid.NewGuid();
	}
	#endregion
}
