// Stand-in for UnityEngine.SystemInfo (Unity engine): a plain Linux desktop.
namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	/// <summary>
	/// Fixed values on any machine; Unity reports the one it runs on.
	/// </summary>
	public sealed class SystemInfo
	{
		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static string deviceName
		{
			get { return "linux"; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Desktop; }
		}

		public static string operatingSystem
		{
			get { return "Linux"; }
		}
	}
}
