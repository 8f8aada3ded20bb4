/*
 * Streams the file through MD5 and turns each of the 16 hash bytes into two lower-case hex digits
 * with the "x2" format, giving 32 characters.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DownloadManager
{
	public static class Md5Hash
	{
		/// <summary>
		/// The file's MD5 hash as 32 lower-case hex digits.
		/// </summary>
		public static string GetMD5HashString(string strFilePath)
		{
			byte[] hash;
			using (MD5 md5 = MD5.Create())
			using (FileStream stream = File.OpenRead(strFilePath))
				hash = md5.ComputeHash(stream);

			StringBuilder sbHash = new StringBuilder();
			foreach (byte b in hash)
				sbHash.Append(b.ToString("x2"));
			return sbHash.ToString();
		}
	}
}
