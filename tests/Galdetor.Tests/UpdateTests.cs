/*
 * Drives ApplicationUpdater's check and install jobs against a server that scripts in
 * stubs/update-server start and stop, then inspects the versions, files and check date they leave
 * behind. Each test runs inside AsNewUser, which points the static PathSettings at a fresh
 * temporary per-user folder, hands the test a new ApplicationModel and a FileManager over it, and
 * afterwards deletes that folder and restores the shared one. Run turns each asynchronous job into
 * an Outcome by waiting for whichever of the updater's four ending events fires first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Update;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// Checking for and installing updates through ApplicationUpdater, as ApplicationUpdaterView
	/// drives it, against the update stand-in (stubs/update-server), as a new user: each test
	/// deploys the shipped files into a per-user folder of its own.
	/// </summary>
	[Collection("Program")]
	public class UpdateTests
	{
		private static readonly string ServerDirectory = FindServerDirectory();

		/// <summary>
		/// stubs/update-server, in the first folder above the test assembly that holds it.
		/// </summary>
		private static string FindServerDirectory()
		{
			// Climbs from the assembly's folder toward the root; Parent is null at the root, which
			// ends the loop.
			for (DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(typeof(UpdateTests).Assembly.Location)); directory != null; directory = directory.Parent)
			{
				string serverDirectory = Path.Combine(directory.FullName, "stubs", "update-server");
				if (Directory.Exists(serverDirectory))
					return serverDirectory;
			}
			throw new DirectoryNotFoundException("stubs/update-server not found above the tests.");
		}

		/// <summary>
		/// Which ending event fired ("UpdateAvailable", "UpdateNotAvailable", "UpdateFinished" or
		/// "Error") and the message it carried.
		/// </summary>
		private class Outcome
		{
			public string Event;
			public string Message;
		}

		private static void Server(string verb)
		{
			// The verb names an executable file in the server folder, such as "start" or "stop",
			// which is run directly rather than through a shell.
			ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(ServerDirectory, verb));
			startInfo.UseShellExecute = false;
			using (Process process = Process.Start(startInfo))
			{
				process.WaitForExit();
				// A non-zero exit fails the test at once, so no test runs against a server that
				// did not start or stop.
				Assert.Equal(0, process.ExitCode);
			}
		}

		/// <summary>
		/// Starts a job of the updater and waits for the event that ends it.
		/// </summary>
		private static Outcome Run(ApplicationUpdater updater, ThreadStart job)
		{
			Outcome outcome = null;
			ManualResetEvent done = new ManualResetEvent(false);
			// Each handler records its outcome before setting done, so the outcome can be read
			// safely once WaitOne returns, even when the event is raised on another thread.
			ApplicationUpdaterEventHandler available = delegate (object s, MessageEventArgs e) { outcome = new Outcome { Event = "UpdateAvailable", Message = e.Message }; done.Set(); };
			ApplicationUpdaterEventHandler notAvailable = delegate (object s, MessageEventArgs e) { outcome = new Outcome { Event = "UpdateNotAvailable", Message = e.Message }; done.Set(); };
			ApplicationUpdaterEventHandler finished = delegate (object s, MessageEventArgs e) { outcome = new Outcome { Event = "UpdateFinished", Message = e.Message }; done.Set(); };
			ApplicationUpdaterEventHandler error = delegate (object s, MessageEventArgs e) { outcome = new Outcome { Event = "Error", Message = e.Message }; done.Set(); };
			// Subscribed before the job starts so an event raised quickly, or during the call
			// itself, is not missed.
			updater.UpdateAvailable += available;
			updater.UpdateNotAvailable += notAvailable;
			updater.UpdateFinished += finished;
			updater.Error += error;
			try
			{
				job();
				// Waits at most 30 seconds; a job that raises none of the four events fails here
				// instead of hanging.
				Assert.True(done.WaitOne(30000), "the updater did not finish");
				return outcome;
			}
			finally
			{
				// Unsubscribed in all cases, so a later Run on the same updater cannot overwrite
				// an earlier Outcome.
				updater.UpdateAvailable -= available;
				updater.UpdateNotAvailable -= notAvailable;
				updater.UpdateFinished -= finished;
				updater.Error -= error;
			}
		}

		/// <summary>
		/// What the view shows when the check finds newer configurations or languages: that they
		/// are there, and the question whether to install them.
		/// </summary>
		private static string ConfigurationsAvailable()
		{
			LanguageDictionary languageDictionary = ApplicationExpert.Instance.LanguageDictionary;
			// Built from the running program's dictionary, so the expected text follows whatever
			// language is loaded.
			return languageDictionary.GetText(DICTIONARY_TAG.TEXT_UPDATE_CONFIG_AVAILABLE) + Environment.NewLine + languageDictionary.GetText(DICTIONARY_TAG.TEXT_UPDATE_INSTALL_QUESTION);
		}

		/// <summary>
		/// Runs the test with the per-user folder of a new user, then goes back to the shared one.
		/// </summary>
		private static void AsNewUser(Action<ApplicationModel, FileManager> test)
		{
			TestProgram.Start();
			// The folder TestProgram.Start set; it is put back afterwards so the other tests in
			// the collection still find it.
			string sharedDirectory = PathSettings.TestUserApplicationDirectory;
			PathSettings.TestUserApplicationDirectory = Path.Combine(Path.GetTempPath(), "galdetor-update-" + Guid.NewGuid().ToString("N"));
			try
			{
				ApplicationModel applicationModel = new ApplicationModel(new ApplicationSettings());
				// SERVICE is the default level; a test may lower it, as the field-trial test does.
				applicationModel.UserLevel = UserLevel.SERVICE;
				test(applicationModel, new FileManager(applicationModel));
			}
			finally
			{
				// Deletes everything the test deployed, recursively.
				Directory.Delete(PathSettings.TestUserApplicationDirectory, true);
				PathSettings.TestUserApplicationDirectory = sharedDirectory;
			}
		}

		[Fact]
		public void CheckListsNewerConfigurationsAndLanguagesAndInstallingRaisesTheVersions()
		{
			Server("start");
			try
			{
				AsNewUser(delegate (ApplicationModel applicationModel, FileManager fileManager)
				{
					ApplicationUpdater updater = new ApplicationUpdater(ApplicationExpert.Instance.LanguageDictionary, applicationModel, null);

					// The first check on a fresh folder must find newer files and record today as
					// the check date.
					Outcome check = Run(updater, updater.StartCheck);
					Assert.Equal("UpdateAvailable", check.Event);
					Assert.Equal(ConfigurationsAvailable(), check.Message);
					Assert.Equal(DateTime.Today, applicationModel.DateLastUpdateCheck);

					Outcome update = Run(updater, updater.StartUpdate);
					Assert.Equal("UpdateFinished", update.Event);
					Assert.Contains("<property name=\"version\" value=\"1.1\" />", File.ReadAllText(Path.Combine(PathSettings.DeviceConfigsDirectory, "StandInBoiler_P2.xml")));
					Assert.Equal("2", applicationModel.GetVersion(FilesUpdater.DeviceConfigurations));
					Assert.Equal("2", applicationModel.GetVersion(FilesUpdater.Languages));
					Assert.Equal("2", new VersionInfo(Path.Combine(PathSettings.LanguagesDirectory, "VersionInfo.xml")).TryGetValue(FilesUpdater.Languages, "0"));
					// the new files carry valid checksums
					Assert.Equal("Geannuleerd", fileManager.LoadLanguageDictionary(LanguageName.NL).GetText(DICTIONARY_TAG.TEXT_CANCELLED));
					Assert.NotNull(fileManager.LoadDeviceConfigurationFile("StandInBoiler"));

					// After installing, a second check finds nothing newer and carries no message.
					Outcome secondCheck = Run(updater, updater.StartCheck);
					Assert.Equal("UpdateNotAvailable", secondCheck.Event);
					Assert.Null(secondCheck.Message);
				});
			}
			finally
			{
				Server("stop");
			}
		}

		[Fact]
		public void FieldTrialConfigurationsAreInstalledWithoutCredentialsAtTheSupervisorLevel()
		{
			Server("start");
			try
			{
				AsNewUser(delegate (ApplicationModel applicationModel, FileManager fileManager)
				{
					ApplicationUpdater updater = new ApplicationUpdater(ApplicationExpert.Instance.LanguageDictionary, applicationModel, null);
					// Set after the updater is made but before the check, so both the check and
					// the install run at this level.
					applicationModel.UserLevel = UserLevel.SUPERVISOR;
					Assert.Equal("UpdateAvailable", Run(updater, updater.StartCheck).Event);

					Assert.Equal("UpdateFinished", Run(updater, updater.StartUpdate).Event);
					Assert.Equal("1", applicationModel.GetVersion(FilesUpdater.FieldTrialConfigurations));
					Assert.NotNull(fileManager.LoadDeviceConfigurationFile("TrialBoiler"));
				});
			}
			finally
			{
				Server("stop");
			}
		}

		[Fact]
		public void CheckWithTheServerStoppedSaysItFailedAndKeepsTheCheckDate()
		{
			Server("stop");
			AsNewUser(delegate (ApplicationModel applicationModel, FileManager fileManager)
			{
				LanguageDictionary languageDictionary = ApplicationExpert.Instance.LanguageDictionary;
				ApplicationUpdater updater = new ApplicationUpdater(languageDictionary, applicationModel, null);
				// Set to a sentinel first so the assertion below shows that a failed check leaves
				// the date alone.
				applicationModel.DateLastUpdateCheck = DateTime.MinValue;

				Outcome check = Run(updater, updater.StartCheck);
				Assert.Equal("UpdateNotAvailable", check.Event);
				// StartsWith because the failure text may be followed by details of the error.
				Assert.StartsWith(languageDictionary.GetText(DICTIONARY_TAG.TEXT_REQUEST_UPDATE_FAILED), check.Message);
				Assert.Equal(DateTime.MinValue, applicationModel.DateLastUpdateCheck);
			});
		}
	}
}
