namespace Utilities.PDK
{
	/// <summary>
	/// The values stored in the bundle table's OS column.
	/// </summary>
	public static class PDKBundles
	{
		public const string WindowsBundle = "Windows";
		public const string LinuxBundle = "Linux";
	}
}
