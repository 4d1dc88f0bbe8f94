using System;
using System.IO;
using Galdetor.Framework;
using Galdetor.IO;
using Galdetor.Model;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// Starts the program's core once, as Main does, with the per-user folder in a temporary
	/// folder and the first-start language question answered.
	/// </summary>
	public static class TestProgram
	{
		private static readonly object startLock = new object();
		private static bool started;

		public static readonly string UserDirectory = Path.Combine(Path.GetTempPath(), "galdetor-tests-" + Guid.NewGuid().ToString("N"));

		public static ApplicationExpert Start()
		{
			lock (startLock)
			{
				if (!started)
				{
					PathSettings.TestUserApplicationDirectory = UserDirectory;
					ApplicationSettings settings = new ApplicationSettings();
					settings.FirstTime = false;
					Assert.True(ApplicationExpert.Instance.Initialize(new StartupHelper(new string[0]), settings));
					started = true;
				}
				return ApplicationExpert.Instance;
			}
		}

		public static ModelCache ModelCache
		{
			get { return (ModelCache)Start().ModelCache; }
		}
	}

	[CollectionDefinition("Program")]
	public class ProgramCollection
	{
	}
}
