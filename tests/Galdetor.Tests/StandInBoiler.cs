using System.Diagnostics;
using System.IO;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// The stand-in boiler of stubs/boiler, which tests/run starts; a test that changes its memory
	/// image starts it again, so the next test finds the image of its data file.
	/// </summary>
	public static class StandInBoiler
	{
		public static void Restart(string protocol = "mcba")
		{
			string folder = Path.GetDirectoryName(typeof(StandInBoiler).Assembly.Location);
			while (!File.Exists(Path.Combine(folder, "stubs/boiler/start")))
			{
				folder = Path.GetDirectoryName(folder);
			}
			using (Process start = Process.Start(new ProcessStartInfo("bash", "stubs/boiler/start " + protocol) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true }))
			{
				start.StandardOutput.ReadToEnd();
				start.WaitForExit();
				Assert.Equal(0, start.ExitCode);
			}
		}
	}
}
