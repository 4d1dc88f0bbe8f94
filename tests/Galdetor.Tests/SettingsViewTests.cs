/*
 * Drives the settings, about, convert and export views of the main window from its menus, finding
 * fields by their labels and pressing buttons by their text. It then checks what the next start
 * would see by building a fresh ApplicationSettings or ApplicationModel. Each test that changes a
 * setting puts the old value back and saves it in a finally block, so later tests of the shared
 * Program collection start from the same settings. File dialogs are answered through WithFileName
 * and other dialogs through TestProgram.DialogAnswer. The print test polls the printer's output
 * folder for a PDF and reads that PDF's text with pdftotext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Gui;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;
using Xunit;
using FileInfo = Galdetor.Data.FileInfo;

using static Galdetor.Tests.TestProgram;

namespace Galdetor.Tests
{
	/// <summary>
	/// The settings and tool views of the main window, and printing, used as a new user uses them:
	/// from the window's menus, typing into the views and answering the dialogs. What a view saves
	/// is read back as the next start reads it, from a new ApplicationSettings.
	/// </summary>
	[Collection("Program")]
	public class SettingsViewTests
	{
		/// <summary>
		/// The port the tests connect on; a test that moves the program to another port sets this
		/// one back.
		/// </summary>
		private const string PORT = "/dev/ttyS90";

		/// <summary>
		/// Where CUPS's PDF printer writes (the Out folder of /etc/cups/cups-pdf.conf, set by tests/run).
		/// </summary>
		private const string PDF_FOLDER = "/tmp/galdetor-pdf";

		/// <summary>
		/// Each instance gets its own folder, named with a dashless GUID, for the data files it
		/// writes.
		/// </summary>
		private readonly ApplicationExpert expert = TestProgram.Start();
		private readonly string folder = Path.Combine(TestProgram.UserDirectory, "views-" + Guid.NewGuid().ToString("N"));

		public SettingsViewTests()
		{
			// xUnit makes a new instance for every test, so this creates an empty folder for each
			// test.
			Directory.CreateDirectory(folder);
		}

		/// <summary>
		/// The open view of the type the window showed last.
		/// </summary>
		private static T View<T>() where T : Form
		{
			// Takes the last visible form of type T in OpenForms; Last throws when there is none,
			// so a view that did not open fails the test here.
			return Application.OpenForms.OfType<T>().Last(form => form.Visible);
		}

		/// <summary>
		/// The field of a view next to its label.
		/// </summary>
		private static Control Field(Form view, string label)
		{
			// The caption must match the label's text exactly, and its parent must be a
			// TableLayoutPanel or the cast throws.
			Label caption = Descendants(view).OfType<Label>().First(each => each.Text == label);
			TableLayoutPanel panel = (TableLayoutPanel)caption.Parent;
			// The field is the control in column 1 of the label's row; GetControlFromPosition
			// gives null when that cell is empty.
			return panel.GetControlFromPosition(1, panel.GetRow(caption));
		}

		/// <summary>
		/// Samples of the stand-in boiler, two seconds, each row as the boiler sends it (36 bytes).
		/// </summary>
		private static DataModel Samples(long time)
		{
			// Row ids are FILETIME ticks of 100 ns, so the two rows are time and time +
			// 10,000,000, one second apart.
			DataModel samples = new DataModel(ModelIdentifier.SAMPLE, DeviceIdentifier.PSU);
			for (int second = 0; second < 2; second++)
			{
				byte[] row = new byte[36];
				// Byte 0 is 45 and then 46, and bytes 1 and 2 stay 38 and 50; the export test
				// reads these back as flow temperatures 45 and 46 and return temperatures 38 and
				// 38.
				row[0] = (byte)(45 + second);
				row[1] = 38;
				row[2] = 50;
				samples.AddData(time + second * 10000000L, row);
			}
			return samples;
		}

		[Fact]
		public void ThePortChosenInTheCommunicationSettingsIsWhereTheBoilerIsFound()
		{
			TestProgram.Run(() =>
			{
				GaldetorMainView window = TestProgram.Window;
				// Starting on another port makes choosing PORT in the view a real change; the
				// finally block sets PORT back.
				TestProgram.ApplicationModelPort("/dev/ttyS89");
				try
				{
					Menu(window, "Settings", "Communication...");
					CommunicationView view = View<CommunicationView>();
					ComboBox port = (ComboBox)Field(view, "Port");
					// The combo box opens with the current port selected and must also list PORT.
					Assert.Equal("/dev/ttyS89", port.SelectedItem);
					Assert.Contains(PORT, port.Items.Cast<string>());
					port.SelectedItem = PORT;
					Press(view, "OK");

					Assert.False(view.Visible);
					// The running model and a fresh ApplicationSettings, read as the next start
					// reads it, must both hold the chosen port before the boiler is looked for
					// there.
					Assert.Equal(PORT, expert.ApplicationModel.BoilerConnectionString);
					Assert.Equal(PORT, new ApplicationSettings().SerialPort);
					WindowTests.FindBoiler();
				}
				finally
				{
					TestProgram.ApplicationModelPort(PORT);
				}
			});
		}

		[Fact]
		public void LoginWithTheRightPasswordRaisesTheLevelAndAWrongOneIsRefused()
		{
			TestProgram.Run(() =>
			{
				GaldetorMainView window = TestProgram.Window;
				ApplicationModel applicationModel = expert.ApplicationModel;
				UserLevel level = applicationModel.UserLevel;
				// Starting from GUEST makes a raised level visible; the old level is restored in
				// the finally block.
				applicationModel.UserLevel = UserLevel.GUEST;
				try
				{
					// The menu text is the dictionary's text followed by the ellipsis the menu
					// item carries.
					Menu(window, "Settings", expert.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_PASSWORD) + "...");
					LoginView view = View<LoginView>();
					TextBox password = Descendants(view).OfType<TextBox>().Single();

					password.Text = "supervisor!";
					Press(view, "OK");
					// A wrong password keeps the view open with a message and leaves the level
					// unchanged.
					Assert.True(view.Visible);
					Assert.Contains("Wrong password.", TestProgram.Texts(view));
					Assert.Equal(UserLevel.GUEST, applicationModel.UserLevel);

					password.Text = "expert";
					Press(view, "OK");
					Assert.False(view.Visible);
					Assert.Equal(UserLevel.EXPERT, applicationModel.UserLevel);
					// The level is saved at once, so a fresh ApplicationSettings already holds
					// EXPERT.
					Assert.Equal(UserLevel.EXPERT, new ApplicationSettings().UserLevel);
				}
				finally
				{
					applicationModel.UserLevel = level;
					// The restored model is given to the cache and then saved, so the settings
					// read by later tests hold the old level again.
					TestProgram.ModelCache.ChangeModel(applicationModel);
					expert.SaveApplicationSettings(DataType.SettingsStorage);
				}
			});
		}

		[Fact]
		public void TheLanguageChosenOnTheFirstStartIsTheLanguageOfTheNextStart()
		{
			// a second language beside the shipped English one, as the update installs it
			string languageFile = Path.Combine(PathSettings.LanguagesDirectory, "language-nl.xml");
			// Walks up the parent folders of the test assembly until one contains
			// stubs/update-server, where the Dutch language file is taken from.
			string serverFolder = Path.GetDirectoryName(typeof(SettingsViewTests).Assembly.Location);
			while (!Directory.Exists(Path.Combine(serverFolder, "stubs", "update-server")))
			{
				serverFolder = Path.GetDirectoryName(serverFolder);
			}
			// Overwrite is allowed, so a copy left by an earlier run is replaced.
			File.Copy(Path.Combine(serverFolder, "stubs", "update-server", "www", "language", "language-nl.xml"), languageFile, true);
			ApplicationModel applicationModel = expert.ApplicationModel;
			LanguageName language = applicationModel.LanguageName;
			// Filled inside the dialog answer and checked after Run returns.
			List<string> offered = new List<string>();
			try
			{
				LanguageDictionary dictionary = TestProgram.Run(() =>
				{
					GaldetorMainView window = TestProgram.Window;
					// With FirstTime set, loading the dictionary is expected to show the
					// LanguageSelector handled below; afterwards the saved settings must have
					// FirstTime false.
					expert.ApplicationSettings.FirstTime = true;
					TestProgram.DialogAnswer = form =>
					{
						ListBox languages = Descendants(form).OfType<ListBox>().FirstOrDefault();
						if (!(form is LanguageSelector) || null == languages)
						{
							// Any other form, or a selector without a list, is not answered by
							// this handler.
							return false;
						}
						// GetItemText gives the text the list shows for each item, such as
						// "Nederlands (NL)".
						offered.AddRange(languages.Items.Cast<object>().Select(languages.GetItemText));
						languages.SelectedItem = LanguageName.NL;
						Press(form, "OK");
						return true;
					};
					// Run hands back the lambda's result, here the dictionary loaded for the
					// chosen language.
					return new LoadLanguageHelper(applicationModel, (FileManager)expert.FileManager).LoadLanguageDictionary();
				});

				Assert.Contains("Nederlands (NL)", offered);
				Assert.Contains("English (EN)", offered);
				Assert.NotNull(dictionary);
				ApplicationSettings next = new ApplicationSettings();
				Assert.False(next.FirstTime);
				Assert.Equal(LanguageName.NL, next.LanguageName);
				// Building an ApplicationModel from the fresh settings checks that the model takes
				// its language from them.
				Assert.Equal(LanguageName.NL, new ApplicationModel(next).LanguageName);
			}
			finally
			{
				// The answer is cleared first so it handles no dialog of a later test; then the
				// language is restored and saved, and the copied file is deleted.
				TestProgram.DialogAnswer = null;
				TestProgram.Run(() =>
				{
					applicationModel.LanguageName = language;
					expert.SaveApplicationSettings(DataType.ApplicationFile);
				});
				File.Delete(languageFile);
			}
		}

		[Fact]
		public void TheChartAndFolderSettingsAreThoseOfTheNextStart()
		{
			TestProgram.Run(() =>
			{
				GaldetorMainView window = TestProgram.Window;
				ApplicationModel applicationModel = expert.ApplicationModel;
				// The old values are kept so the finally block can restore and save them.
				int timeAxis = applicationModel.TimeAxisSeconds;
				int minimum = applicationModel.MinYAxisValue;
				bool measureLineFixed = applicationModel.MeasureLineFixed;
				try
				{
					Menu(window, "Settings", "Graphics and directories...");
					GraphicsAndDirsView view = View<GraphicsAndDirsView>();
					// The view shows the folders the program uses, each as a text field.
					Assert.Equal(TestProgram.UserDirectory, Field(view, "User folder").Text);
					Assert.Equal(PathSettings.DeviceConfigsDirectory, Field(view, "Configurations").Text);
					Assert.Equal(PathSettings.LanguagesDirectory, Field(view, "Languages").Text);
					((NumericUpDown)Field(view, "Time axis (s)")).Value = timeAxis + 60;
					((NumericUpDown)Field(view, "Temperature axis minimum")).Value = minimum - 10;
					((CheckBox)Field(view, "Measure line fixed")).Checked = !measureLineFixed;
					Press(view, "OK");

					Assert.False(view.Visible);
					// A fresh model built from fresh settings must show the saved values; for
					// example, a time axis of 300 s comes back as 360 and a minimum of 0 as -10.
					ApplicationModel next = new ApplicationModel(new ApplicationSettings());
					Assert.Equal(timeAxis + 60, next.TimeAxisSeconds);
					Assert.Equal(minimum - 10, next.MinYAxisValue);
					Assert.Equal(!measureLineFixed, next.MeasureLineFixed);
				}
				finally
				{
					applicationModel.TimeAxisSeconds = timeAxis;
					applicationModel.MinYAxisValue = minimum;
					applicationModel.MeasureLineFixed = measureLineFixed;
					TestProgram.ModelCache.ChangeModel(applicationModel);
					expert.SaveApplicationSettings(DataType.SettingsStorage);
				}
			});
		}

		[Fact]
		public void AboutShowsTheVersionOfTheProgram()
		{
			// The version is the file version of the main program assembly; it must be four
			// dot-separated numbers, and the view must show it after "Version ".
			string version = FileVersionInfo.GetVersionInfo(typeof(GaldetorMainView).Assembly.Location).FileVersion;
			Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", version);
			TestProgram.Run(() =>
			{
				Menu(TestProgram.Window, "Help", "About...");
				AboutView view = View<AboutView>();
				try
				{
					Assert.Contains("Version " + version, TestProgram.Texts(view));
					Assert.Contains("About Galdetor", TestProgram.Texts(view));
				}
				finally
				{
					// Pressing OK in the finally block closes the view even when an assertion
					// fails, so it does not stay open for later tests.
					Press(view, "OK");
				}
				Assert.False(view.Visible);
			});
		}

		[Fact]
		public void BinaryDataFilesAreConvertedToXml()
		{
			// The .pab and .smb binary files are expected to be replaced by .par and .smz files of
			// the same base name.
			string parameterFile = Path.Combine(folder, "parameters.pab");
			string sampleFile = Path.Combine(folder, "samples.smb");
			long time = new DateTime(2025, 6, 2, 10, 30, 0).ToFileTime();
			byte[] parameters = new byte[] { 10, 20, 30, 40, 50, 60, 70, 80, 8, 1, 10, 11, 12, 13, 14, 15 };
			try
			{
				TestProgram.Run(() =>
				{
					GaldetorMainView window = TestProgram.Window;
					// The identification is loaded first, so the converted files read back with
					// the boiler name checked below.
					DataFileTests.IdentifyStandInBoiler();
					DataModel parameterModel = new DataModel(ModelIdentifier.PARAMETER, DeviceIdentifier.PSU);
					parameterModel.AddData(0, parameters);
					TestProgram.ModelCache.ChangeModel(parameterModel);
					expert.ApplicationControl.SaveFileData(ModelIdentifier.PARAMETER, parameterFile);
					TestProgram.ModelCache.ChangeModel(Samples(time));
					((FileManager)expert.FileManager).WriteDataFile(expert.ApplicationControl.CompilateDataFile(ModelIdentifier.SAMPLE), sampleFile);
					Assert.True(File.Exists(parameterFile) && File.Exists(sampleFile));

					// Both paths go to the file dialog as one string, each in quotes, as a
					// multi-file choice.
					WithFileName("\"" + parameterFile + "\" \"" + sampleFile + "\"", () => Menu(window, "Tools", "Convert files..."));
					ConvertFilesView view = View<ConvertFilesView>();
					// The conversion is done when the view offers Close; the view's texts are the
					// log that names the converted files.
					Assert.True(TestProgram.WaitFor(() => Descendants(view).OfType<Button>().Any(button => button.Text == "Close")), string.Join(" ", TestProgram.Texts(view)));
					string log = string.Join(" ", TestProgram.Texts(view));
					Press(view, "Close");
					Assert.Contains("parameters.par", log);
					Assert.Contains("samples.smz", log);
				});

				// The conversion removes the binary files and leaves only the XML versions.
				Assert.False(File.Exists(parameterFile));
				Assert.False(File.Exists(sampleFile));
				string xmlParameterFile = Path.ChangeExtension(parameterFile, "par");
				Assert.NotNull(XDocument.Load(xmlParameterFile).Root);
				DataFile readParameters = expert.ApplicationControl.ReadDataFile(ModelIdentifier.PARAMETER, new FileInfo(xmlParameterFile));
				Assert.Equal("Stand-in boiler (MCBA)", readParameters.BoilerIdentifier.BoilerName);
				Assert.Equal(parameters, readParameters.DataModels.Single().GetData(0L));
				// The .smz file is read with the compressed sample type given explicitly.
				DataFile readSamples = expert.ApplicationControl.ReadDataFile(ModelIdentifier.SAMPLE, new FileInfo(FileType.CompressedSampleFileType, Path.ChangeExtension(sampleFile, "smz"), false));
				DataModel readSample = readSamples.DataModels.Single();
				// Row ids survive the conversion: time and one second later.
				Assert.Equal(new[] { time, time + 10000000L }, readSample.TableRows.Keys);
				Assert.Equal(Samples(time).GetData(time), readSample.GetData(time));
			}
			finally
			{
				// no samples of this test are left for the next
				TestProgram.Run(() => TestProgram.ModelCache.RemoveDataModels(ModelIdentifier.SAMPLE));
			}
		}

		[Fact]
		public void ARecordedSampleFileIsExportedToASpreadsheet()
		{
			string sampleFile = Path.Combine(folder, "recording.smz");
			string spreadsheet = Path.Combine(folder, "recording.xls");
			long time = new DateTime(2025, 6, 2, 11, 0, 0).ToFileTime();
			try
			{
				TestProgram.Run(() =>
				{
					GaldetorMainView window = TestProgram.Window;
					DataFileTests.IdentifyStandInBoiler();
					TestProgram.ModelCache.ChangeModel(Samples(time));
					DataFile recording = expert.ApplicationControl.CompilateDataFile(ModelIdentifier.SAMPLE);
					// The compiled file is marked compressed before it is written to the .smz
					// name.
					recording.FileType = FileType.CompressedSampleFileType;
					((FileManager)expert.FileManager).WriteDataFile(recording, sampleFile);
					// Clearing the cache makes sure the two rows seen next come only from opening
					// the file.
					TestProgram.ModelCache.ClearCache();

					WithFileName(sampleFile, () => Menu(window, "File", "Open recording..."));
					Assert.Equal(2, TestProgram.ModelCache.GetDataModels(ModelIdentifier.SAMPLE).Single().Count);

					Menu(window, "File", "Export recording...");
					SampleExportView view = View<SampleExportView>();
					TreeView items = Descendants(view).OfType<TreeView>().Single();
					// Checks the group node whose text is the dictionary's TEXT_GROUP1; the
					// assertions below need that group to hold the flow and return temperatures.
					items.Nodes.Cast<TreeNode>().Single(node => node.Text == expert.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_GROUP1)).Checked = true;
					// The Export... button opens a save dialog, answered with the spreadsheet
					// path.
					WithFileName(spreadsheet, () => Press(view, "Export..."));
					// The view closes after a successful export; otherwise its texts go into the
					// failure message.
					Assert.False(view.Visible, string.Join(" ", TestProgram.Texts(view)));
				});
			}
			finally
			{
				// no samples of this test are left for the next
				TestProgram.Run(() => TestProgram.ModelCache.RemoveDataModels(ModelIdentifier.SAMPLE));
			}

			XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
			// Each Row becomes an array of its cell values in document order.
			string[][] rows = XDocument.Load(spreadsheet).Descendants(ss + "Row")
				.Select(row => row.Elements(ss + "Cell").Select(cell => cell.Value).ToArray()).ToArray();
			// The header is the first row that holds the item name; the row under it holds units
			// and the rows after it hold values.
			string[] header = rows.First(row => row.Contains("Flow temperature"));
			int flow = Array.IndexOf(header, "Flow temperature");
			int returns = Array.IndexOf(header, "Return temperature");
			Assert.True(returns >= 0);
			// SkipWhile compares by reference, stopping at the very array found as header.
			string[][] below = rows.SkipWhile(row => row != header).Skip(1).ToArray();
			Assert.Equal("°C", below[0][flow]);
			string[][] values = below.Skip(1).ToArray();
			// The values 45 and 46 are byte 0 of the two rows Samples builds.
			Assert.Equal(new[] { "45", "46" }, values.Select(row => row[flow]));
			Assert.Equal(new[] { "38", "38" }, values.Select(row => row[returns]));
		}

		[Fact]
		public void TheParametersViewPrintsItsNamesAndValuesToThePdfPrinter()
		{
			// One second of slack lets the LastWriteTime check accept a PDF stamped just before
			// the click.
			DateTime start = DateTime.Now.AddSeconds(-1);
			TestProgram.Run(() =>
			{
				GaldetorMainView window = TestProgram.Window;
				TestProgram.ApplicationModelPort(PORT);
				WindowTests.FindBoiler();
				Menu(window, "Boiler", expert.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_PARAMETERS));
				Form view = null;
				// The view is matched by type name and waited for, since it can appear some time
				// after the menu click.
				Assert.True(TestProgram.WaitFor(() => null != (view = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Visible && form.GetType().Name == "ParametersView"))));
				// Counting the dialogs first means only dialogs shown after the click are checked.
				int before = TestProgram.Dialogs.Count;
				TestProgram.Click(view, "Print...");
				// the print dialog was shown and answered OK
				Assert.Contains(TestProgram.Dialogs.Skip(before), text => text.StartsWith("Print"));
			});

			string text = null;
			Stopwatch waited = Stopwatch.StartNew();
			// Polls every 500 ms for up to 60 s for the newest non-empty PDF written since start;
			// a PDF still being written may not hold the name yet, so polling goes on until it
			// does.
			while (waited.Elapsed < TimeSpan.FromSeconds(60))
			{
				string pdf = Directory.Exists(PDF_FOLDER) ? Directory.GetFiles(PDF_FOLDER, "*.pdf").Select(name => new System.IO.FileInfo(name))
					.Where(file => file.LastWriteTime >= start && file.Length > 0).OrderBy(file => file.LastWriteTime).Select(file => file.FullName).LastOrDefault() : null;
				if (null != pdf)
				{
					// the font draws "fi" and "fl" as ligatures, which pdftotext gives as one character each
					text = PdfText(pdf).Replace("\uFB01", "fi").Replace("\uFB02", "fl");
					if (text.Contains("Maximum flow temperature"))
					{
						break;
					}
				}
				System.Threading.Thread.Sleep(500);
			}
			// The text stays null only when no PDF was found at all.
			Assert.NotNull(text);
			string[] lines = text.Split('\n');
			// \s+ allows for the layout's spacing; P1 and P3 need exact values, while P2 accepts
			// any digits.
			Assert.Matches(@"P1\s+Maximum flow temperature\s+10\s+°C", lines.First(line => line.Contains("Maximum flow temperature")));
			Assert.Matches(@"P2\s+Maximum central heating power\s+\d+\s+%", lines.First(line => line.Contains("Maximum central heating power")));
			Assert.Matches(@"P3\s+Hot water setpoint\s+30\s+°C", lines.First(line => line.Contains("Hot water setpoint")));
		}

		/// <summary>
		/// The text of a PDF's pages, laid out as printed (pdftotext of poppler-utils).
		/// </summary>
		private static string PdfText(string pdf)
		{
			// -layout keeps the printed columns, and the trailing "-" sends the text to standard
			// output.
			ProcessStartInfo startInfo = new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -");
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
			using (Process process = Process.Start(startInfo))
			{
				// Reading all output before WaitForExit keeps the process from blocking on a full
				// pipe.
				string text = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				// A failed run gives an empty string, so the polling loop simply tries again.
				return 0 == process.ExitCode ? text : string.Empty;
			}
		}
	}
}
