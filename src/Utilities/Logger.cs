using System;

namespace Utilities
{
	/// <summary>
	/// Writes the library's log lines to the console.
	/// </summary>
	public static class Logger
	{
		public static void WriteLine(string strLine)
		{
			Console.WriteLine(strLine);
		}
	}
}
