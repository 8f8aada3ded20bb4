using System.Diagnostics;
using System.Threading.Tasks;

namespace ProcessThreads
{
	/// <summary>
	/// Runs an external program and collects what it prints.
	/// </summary>
	public class ProcessRunner
	{
		/// <summary>
		/// Starts the program without a shell, waits for it and gives back its standard output,
		/// standard error and exit code. iArcNum is accepted but not used.
		/// </summary>
		public void RunProcess(string strExe, string strArguments, short iArcNum, ref string strOutput, ref string strError, ref int iExitCode)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(strExe, strArguments);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;

			using (Process process = Process.Start(startInfo))
			{
				// Standard error is read on another task so that neither pipe can fill up and
				// block the program.
				Task<string> errorTask = process.StandardError.ReadToEndAsync();
				strOutput = process.StandardOutput.ReadToEnd();
				strError = errorTask.Result;
				process.WaitForExit();
				iExitCode = process.ExitCode;
			}
		}
	}
}
