using System.IO;

namespace Utilities.PDK
{
	/// <summary>
	/// A new, empty folder under the system's temporary folder.
	/// </summary>
	public class TemporaryDirectory
	{
		private string m_strTempDirectory;

		public TemporaryDirectory()
		{
			m_strTempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(m_strTempDirectory);
		}

		public string TempDirectoryString
		{
			get { return m_strTempDirectory; }
		}
	}
}
