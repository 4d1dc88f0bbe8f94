using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Gui;
using Galdetor.IO;
using Galdetor.Model;
using Galdetor.Service;
using Xunit;
using FileInfo = Galdetor.Data.FileInfo;

using static Galdetor.Tests.TestProgram;

namespace Galdetor.Tests
{
	/// <summary>
	/// Recording the samples of the stand-in boiler to a log file, from the window's menu and from
	/// the command line, and opening logs and events files again, through the main window.
	/// </summary>
	[Collection("Program")]
	public class RecordingTests
	{
		private const string PORT = "/dev/ttyS90";

		[Fact]
		public void RecordingFromTheMenuWritesTheSamplesOfTheBoiler()
		{
			string folder = NewFolder();
			TestProgram.Run(() =>
			{
				DateTime start;
				string log = Record(folder, out start);
				AssertHoldsTheSamplesOfTheBoiler(ReadLog(log), start);
			});
		}

		[Theory]
		[InlineData("-f", "smz")]
		[InlineData("-b", "smb")]
		public void RecordingFromTheCommandLineWritesTheSamplesOfTheBoiler(string option, string extension)
		{
			string folder = NewFolder();
			TestProgram.Run(() =>
			{
				TestProgram.ApplicationModelPort(PORT);
				StartupHelper before = ApplicationExpert.Instance.StartupHelper;
				DateTime start = DateTime.Now;
				try
				{
					// As the program is started: "Galdetor.exe -f <file>"; the timer service hands
					// the startup helper to the window's GuiControl.
					ApplicationExpert.Instance.StartupHelper = new StartupHelper(new[] { option, Path.Combine(folder, "recording") });
					((IPropertyListener)TestProgram.GuiControl).OnPropertyEvent(Property.STARTUP_TIMER_EVENT, ApplicationExpert.Instance.StartupHelper);
					Assert.True(Recording(), Report());
					WaitForSamples(start);
				}
				finally
				{
					StopRecording();
					ApplicationExpert.Instance.StartupHelper = before;
				}
				AssertHoldsTheSamplesOfTheBoiler(ReadLog(LogFile(folder, extension)), start);
			});
		}

		[Fact]
		public void ARecordedLogOpensAgainWithItsSamples()
		{
			string folder = NewFolder();
			TestProgram.Run(() =>
			{
				try
				{
					string log = Record(folder, out _);
					DataModel[] recorded = ReadLog(log);

					WithFileName(log, () => Menu(TestProgram.Window, "File", "Open recording..."));
					DataModel[] loaded = TestProgram.ModelCache.GetDataModels(ModelIdentifier.SAMPLE);
					Assert.Equal(recorded.Select(Rows), loaded.Select(Rows));
					AssertHoldsTheSamplesOfTheBoiler(loaded, DateTime.MinValue);

					// a RENDALIXConnect2 log is put on one timeline as it opens: a point just
					// before a sample, within the interval, keeps the sample before it
					string samples = Path.Combine(folder, "connect.smp");
					File.WriteAllText(samples, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<datafile type=\"sample\">\n  <header>\n"
						+ "    <property name=\"application.name\" value=\"RENDALIXConnect2\" />\n    <property name=\"file.type\" value=\"smp\" />\n"
						+ "    <property name=\"boiler.type\" value=\"3.11.10.2\" />\n    <property name=\"boiler.name\" value=\"Stand-in boiler (MCBA)\" />\n  </header>\n"
						+ "  <datamodel type=\"identification\" device=\"PSU:0\" interval=\"1000\"><data id=\"0\">00030A0200</data></datamodel>\n"
						+ "  <datamodel type=\"sample\" device=\"PSU:0\" interval=\"1000\">"
						+ "<data id=\"2026-12-18T10:00:00.000\">2D</data><data id=\"2026-12-18T10:00:01.000\">2E</data><data id=\"2026-12-18T10:00:02.500\">2F</data></datamodel>\n</datafile>\n");
					DateTime first = new DateTime(2026, 12, 18, 10, 0, 0);
					Assert.Equal(new[] { first, first.AddSeconds(1), first.AddSeconds(2) }.Select(time => time.ToFileTime() + ": " + (time.Second == 0 ? "2D" : "2E")),
						Rows(ReadLog(samples).Single()).Split('\n'));
				}
				finally
				{
					LeaveTheLog(folder);
				}
			});
		}

		[Fact]
		public void AnEventsFileOpensWithItsLog()
		{
			string folder = NewFolder();
			TestProgram.Run(() =>
			{
				try
				{
					string log = Record(folder, out _);
					DateTime first = DateTime.FromFileTime(ReadLog(log)[0].GetRowId(0));
					string events = Path.Combine(folder, "analysis.evt");
					File.WriteAllText(events,
						"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
						+ "<analysis.report>\n"
						+ "  <properties>\n"
						+ "    <property name=\"file.name\" value=\"" + Path.GetFileName(log) + "\" />\n"
						+ "  </properties>\n"
						+ "  <event.model>\n"
						+ "    <event name=\"Burner off\" time=\"" + first.AddSeconds(1).ToString("yyyy-MM-ddTHH:mm:ss") + "\" state=\"FALL\" />\n"
						+ "    <event name=\"Burner on\" time=\"" + first.ToString("yyyy-MM-ddTHH:mm:ss") + "\" state=\"rise\" />\n"
						+ "  </event.model>\n"
						+ "</analysis.report>\n");

					WithFileName(events, () => Menu(TestProgram.Window, "File", "Open recording..."));
					EventsModel eventsModel = TestProgram.ModelCache.GetModel(ModelIdentifier.EVENTS) as EventsModel;
					Assert.True(null != eventsModel, Report());
					Assert.Equal(Path.GetFullPath(log), Path.GetFullPath(eventsModel.FilePath));
					Assert.Equal(new[] { "Burner on rise", "Burner off fall" }, eventsModel.Events.Select(each => each.Name + " " + each.State));
					Assert.Equal(first.ToString("s"), eventsModel.Events[0].DateTime.ToString("s"));
					Assert.Equal(ReadLog(log).Select(Rows), TestProgram.ModelCache.GetDataModels(ModelIdentifier.SAMPLE).Select(Rows));
				}
				finally
				{
					LeaveTheLog(folder);
				}
			});
		}

		private static string NewFolder()
		{
			string folder = Path.Combine(TestProgram.UserDirectory, "recording-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Records a few samples into a compressed log in the folder, as the menu does, and gives
		/// the log written and when the recording began.
		/// </summary>
		private static string Record(string folder, out DateTime start)
		{
			TestProgram.ApplicationModelPort(PORT);
			start = DateTime.Now;
			try
			{
				StartRecording(Path.Combine(folder, "recorded.smz"));
				WaitForSamples(start);
			}
			finally
			{
				StopRecording();
			}
			Settle();
			return LogFile(folder, "smz");
		}

		/// <summary>
		/// After a log is opened the window shows it and reads no boiler; recording again (as a
		/// user does to leave the log) goes back to the boiler, for the tests that follow.
		/// </summary>
		private static void LeaveTheLog(string folder)
		{
			StartRecording(Path.Combine(folder, "after.smz"));
			StopRecording();
		}

		/// <summary>
		/// Boiler > Start recording... into the file; the Boiler menu then offers to stop.
		/// </summary>
		private static void StartRecording(string fileName)
		{
			WithFileName(fileName, () => Menu(TestProgram.Window, "Boiler", "Start recording..."));
			Assert.True(Recording(), Report());
		}

		/// <summary>
		/// Boiler > Stop recording, when the menu offers it; then it offers to start again.
		/// </summary>
		private static void StopRecording()
		{
			if (Recording())
			{
				Menu(TestProgram.Window, "Boiler", "Stop recording");
			}
			Assert.False(Recording());
		}

		/// <summary>
		/// Whether the window records, as its Boiler menu shows it: Stop recording enabled and
		/// Start recording not, or the other way round.
		/// </summary>
		private static bool Recording()
		{
			ToolStripMenuItem boiler = Descendants(TestProgram.Window).OfType<MenuStrip>().First().Items.OfType<ToolStripMenuItem>().First(item => item.Text == "Boiler");
			boiler.ShowDropDown();
			try
			{
				ToolStripItem start = boiler.DropDownItems.OfType<ToolStripItem>().First(item => item.Text == "Start recording...");
				ToolStripItem stop = boiler.DropDownItems.OfType<ToolStripItem>().First(item => item.Text == "Stop recording");
				Assert.NotEqual(start.Enabled, stop.Enabled);
				return stop.Enabled;
			}
			finally
			{
				boiler.HideDropDown();
			}
		}

		/// <summary>
		/// Lets the boiler give two samples after the start.
		/// </summary>
		private static void WaitForSamples(DateTime start)
		{
			Func<DataModel[]> samples = () => TestProgram.ModelCache.GetDataModels(ModelIdentifier.SAMPLE);
			Assert.True(TestProgram.WaitFor(() => samples().Any(model => model.TableRows.Keys.Count(key => DateTime.FromFileTime(key) > start) >= 2)),
				"samples since " + start.ToString("HH:mm:ss.fff") + ": "
				+ string.Join("; ", samples().Select(model => model.DeviceIdentifier + " " + model.Count + " rows" + (0 == model.Count ? "" : ", last " + DateTime.FromFileTime(model.TableRows.Keys.Last()).ToString("HH:mm:ss.fff"))))
				+ "\nanswers: " + string.Join(" / ", TestProgram.Answers.Skip(TestProgram.Answers.Count - 8).Select(answer => answer.ModelIdentifier + " " + answer.UserAction + " " + answer.Result))
				+ "\n" + Report());
		}

		/// <summary>
		/// Lets a sample asked for before recording stopped arrive (the samples stop changing).
		/// </summary>
		private static void Settle()
		{
			int rows = -1;
			DateTime since = DateTime.Now;
			TestProgram.WaitFor(() =>
			{
				int now = TestProgram.ModelCache.GetDataModels(ModelIdentifier.SAMPLE).Sum(model => model.Count);
				if (now != rows)
				{
					rows = now;
					since = DateTime.Now;
				}
				return DateTime.Now - since > TimeSpan.FromMilliseconds(1500);
			});
		}

		/// <summary>
		/// The log the recording wrote into the folder: one file, named after its start.
		/// </summary>
		private static string LogFile(string folder, string extension)
		{
			string[] files = Directory.GetFiles(folder);
			Assert.True(1 == files.Length, "files: " + string.Join(", ", files) + "\n" + Report());
			Assert.EndsWith("." + extension, files[0]);
			return files[0];
		}

		/// <summary>
		/// The sample models of a log, read as the program reads it: a binary log through
		/// DataBinaryFileReader, the others through ApplicationControl and the FileManager.
		/// </summary>
		private static DataModel[] ReadLog(string fileName)
		{
			ApplicationExpert expert = TestProgram.Start();
			DataFile dataFile;
			if (FileType.BinSampleFileType.Equals(FileType.GetFileType(fileName)))
			{
				string warning = null;
				dataFile = new DataBinaryFileReader(expert.BoilerIdentifierBuilder).ReadDataFile(fileName, ref warning);
				Assert.Null(warning);
			}
			else
			{
				dataFile = expert.ApplicationControl.ReadDataFile(ModelIdentifier.SAMPLE, new FileInfo(fileName));
			}
			Assert.True(dataFile.IsValid(), fileName);
			Assert.Equal("Stand-in boiler (MCBA)", dataFile.BoilerIdentifier.BoilerName);
			return dataFile.DataModels;
		}

		/// <summary>
		/// Every row holds the samples of the stand-in boiler (sample table 0: 45 60 50 40 30 20 10
		/// 5) as its configuration reads them; there are two at least, all from after the start.
		/// </summary>
		private static void AssertHoldsTheSamplesOfTheBoiler(DataModel[] models, DateTime start)
		{
			Assert.Single(models);
			Assert.True(models[0].Count >= 2, models[0].Count + " rows");
			Assert.All(models[0].TableRows.Keys, key => Assert.True(DateTime.FromFileTime(key) > start, "a row from before the recording: " + DateTime.FromFileTime(key).ToString("HH:mm:ss.fff") + " < " + start.ToString("HH:mm:ss.fff")));
			SampleCollectionModel samples = new SampleCollectionModel(models, TestProgram.ModelCache.GetConfigurationModels(ModelIdentifier.SAMPLE));
			List<DataCollectionItem> items = Enumerable.Range(0, samples.ItemCount).Select(samples.GetDataCollectionItem).ToList();
			foreach (long row in models[0].TableRows.Keys)
			{
				Assert.Equal("45", items.Single(item => item.ConfigurationItem.Name == "Flow temperature").GetValueText(row));
				Assert.Equal("60", items.Single(item => item.ConfigurationItem.Name == "Return temperature").GetValueText(row));
				Assert.Equal("500", items.Single(item => item.ConfigurationItem.Name == "Fan speed").GetValueText(row));
			}
		}

		private static string Rows(DataModel model)
		{
			return string.Join("\n", model.TableRows.Select(row => row.Key + ": " + BitConverter.ToString(row.Value)));
		}

	}
}
