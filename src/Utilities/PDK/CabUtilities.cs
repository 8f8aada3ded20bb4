using System;
using System.IO;
using ProcessThreads;

namespace Utilities.PDK
{
	/// <summary>
	/// Packs and unpacks cabinet files with gcab.
	/// </summary>
	public static class CabUtilities
	{
		private const string kstrCabTool = "gcab";

		public static void ExtractCab(string strCabFile, TemporaryDirectory tempDir)
		{
			RunCabTool("-x -C \"" + tempDir.TempDirectoryString + "\" \"" + strCabFile + "\"");
		}

		/// <summary>
		/// Packs every file of the folder into the cab under its bare name.
		/// </summary>
		public static void CreateCab(string strCabFile, TemporaryDirectory tempDir)
		{
			string strArguments = "-c -n \"" + strCabFile + "\"";
			foreach (string strFile in Directory.GetFiles(tempDir.TempDirectoryString))
				strArguments += " \"" + strFile + "\"";
			RunCabTool(strArguments);
		}

		private static void RunCabTool(string strArguments)
		{
			string strOutput = "";
			string strError = "";
			int iExitCode = 0;
			new ProcessRunner().RunProcess(kstrCabTool, strArguments, 0, ref strOutput, ref strError, ref iExitCode);
			if (iExitCode != 0)
				throw new Exception(kstrCabTool + " failed: " + strError);
		}
	}
}
