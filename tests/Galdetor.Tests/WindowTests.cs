using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Gui;
using Galdetor.Gui.Component;
using Galdetor.Language;
using Galdetor.Model;
using Xunit;

using static Galdetor.Tests.TestProgram;

namespace Galdetor.Tests
{
	/// <summary>
	/// The main window and its views, driven as a user drives them, against the stand-in boiler.
	/// </summary>
	[Collection("Program")]
	public class WindowTests
	{
		/// <summary>
		/// The port FindBoiler selects by default, and the one that tests which switch ports put
		/// back afterwards.
		/// </summary>
		private const string PORT = "/dev/ttyS90";
		/// <summary>
		/// FindBoiler waits for a new dialog that contains this name, which shows the boiler was
		/// found.
		/// </summary>
		private const string BOILER_NAME = "Stand-in boiler (MCBA)";

		[Fact]
		public void FindTheBoilerFromTheMenu()
		{
			// Boiler > Find boiler on the stand-in's port: the program says it found the boiler by its name.
			TestProgram.Run(() => FindBoiler());
		}

		[Fact]
		public void TheParametersViewShowsTheParametersOfTheBoiler()
		{
			TestProgram.Run(() =>
			{
				// P1 is the item to wait for, so the values are read only after the view has built
				// that row.
				Form view = OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_PARAMETERS), "ParametersView", "P1");
				Assert.Equal("10", Value(view, "P1"));
				Assert.Equal("20", Value(view, "P2"));
				CloseViews();
			});
		}

		[Fact]
		public void TheIdentificationViewShowsTheIdentificationOfTheBoiler()
		{
			TestProgram.Run(() =>
			{
				Form view = OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_IDENTIFICATION), "IdentificationsView", "Boiler code");
				Assert.Equal("10", Value(view, "Boiler code"));
				Assert.Equal("3", Value(view, "Number of failures"));
				Assert.Equal("2", Value(view, "Parameter type"));
				CloseViews();
			});
		}

		[Fact]
		public void TheFailuresViewShowsAPageForEachFailure()
		{
			TestProgram.Run(() =>
			{
				Form view = OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_FAILURES), "FailuresView", "Failure code");
				Assert.Equal(new[] { "1", "2", "3" }, Pages(view).Select(page => page.Text));
				Assert.Equal(new[] { "11", "21", "31" }, Pages(view).Select(page => Value(page, "Failure code")));
				// The view also shows a count line made of the dictionary text and the number of
				// failures.
				Assert.Contains(Text(DICTIONARY_TAG.TEXT_FAILURES_NR_OF) + " 3", TestProgram.Texts(view));
				CloseViews();
			});
		}

		[Fact]
		public void TheEepromViewShowsTheBytesOfTheBoiler()
		{
			TestProgram.Run(() =>
			{
				FindBoiler();
				// The view is opened directly rather than through OpenFromBoilerMenu, because it
				// is awaited by a line of its hex dump instead of by a row: address 0080 followed
				// by the sixteen bytes E0 to EF.
				Menu(TestProgram.Window, "Boiler", "EEPROM");
				Form view = null;
				Assert.True(TestProgram.WaitFor(() => null != (view = Shown("EepromView"))
					&& TestProgram.Texts(view).Any(text => text.Contains("0080  E0 E1 E2 E3 E4 E5 E6 E7 E8 E9 EA EB EC ED EE EF"))), Report());
				CloseViews();
			});
		}

		[Fact]
		public void AChangedParameterIsSentToTheBoiler()
		{
			try
			{
				TestProgram.Run(() =>
				{
					Form view = OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_PARAMETERS), "ParametersView", "P2");
					// Toggling between 21 and 22 makes the written value differ from the one shown
					// (21 shown gives 22), so the later check fails if nothing was written.
					string written = Value(view, "P2") == "21" ? "22" : "21";
					// The row is kept so that its disposal, below, shows that the view rebuilt its
					// rows.
					DataComponentControl row = Row(view, "P2");
					Edit(row, written);
					Assert.Equal(written, Value(view, "P2"));

					Menu(view, Text(DICTIONARY_TAG.TEXT_PARAMETERS), Text(DICTIONARY_TAG.TEXT_MENU_SEND_TO_DEVICE));
					// The view shows the parameters the boiler gives back after the write.
					Assert.True(TestProgram.WaitFor(() => row.IsDisposed && null != Row(view, "P2")), Report());

					// Read afresh: closing the view drops the parameters the program holds.
					CloseViews();
					view = OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_PARAMETERS), "ParametersView", "P2");
					Assert.Equal(written, Value(view, "P2"));
					CloseViews();
				});
			}
			finally
			{
				StandInBoiler.Restart();
			}
		}

		[Fact]
		public void ResettingTheFailuresEmptiesTheFailuresView()
		{
			try
			{
				TestProgram.Run(() =>
				{
					Form view = OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_FAILURES), "FailuresView", "Failure code");
					Assert.NotEmpty(Pages(view));

					Menu(view, Text(DICTIONARY_TAG.TEXT_FAILURES), Text(DICTIONARY_TAG.TEXT_MENU_RESET));
					// After the reset the view shows the failures the boiler gives back: none.
					Assert.True(TestProgram.WaitFor(() => !Pages(view).Any()
						&& TestProgram.Texts(view).Contains(Text(DICTIONARY_TAG.TEXT_NO_FAILURES))), Report());
					CloseViews();
				});
			}
			finally
			{
				StandInBoiler.Restart();
			}
		}

		[Fact]
		public void SavedParametersOpenAgainWithTheSameValues()
		{
			// A new name under the user directory, made of parameters-, 32 hex digits and the
			// parameter file type's extension, so File.Exists cannot find a file left by an
			// earlier run.
			string fileName = Path.Combine(TestProgram.UserDirectory, "parameters-" + Guid.NewGuid().ToString("N") + "." + FileType.GetFileType(ModelIdentifier.PARAMETER).Extension);
			TestProgram.Run(() =>
			{
				Form view = OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_PARAMETERS), "ParametersView", "P1");
				// The texts of every row before saving, compared in full after the file is opened.
				List<string> shown = Values(view);

				// Both the save and the later open run inside WithFileName with the same fileName,
				// so the file read back is the one just written.
				WithFileName(fileName, () => Menu(view, Text(DICTIONARY_TAG.TEXT_PARAMETERS), "Save..."));
				Assert.True(File.Exists(fileName), Report());

				// The parameters shown next come from the file alone.
				CloseViews();
				WithFileName(fileName, () => Menu(TestProgram.Window, "File", "Open data file", Text(DICTIONARY_TAG.TEXT_PARAMETERS) + "..."));
				Assert.True(TestProgram.WaitFor(() => null != (view = Shown("ParametersView")) && null != Row(view, "P1")), Report());
				Assert.Equal(shown, Values(view));
				Assert.Equal("10", Value(view, "P1"));
				CloseViews();
			});
		}

		[Fact]
		public void FindingOnAPortWithNoBoilerSaysSo()
		{
			try
			{
				TestProgram.Run(() =>
				{
					CloseViews();
					TestProgram.ApplicationModelPort("/dev/ttyS89");
					// Counting the dialogs first lets the checks look only at the ones raised by
					// this find.
					int before = TestProgram.Dialogs.Count;
					Menu(TestProgram.Window, "Boiler", "Find boiler");
					Assert.True(TestProgram.WaitFor(() => TestProgram.Dialogs.Skip(before).Any(text => text.Contains(Text(DICTIONARY_TAG.TEXT_NO_BOILER_CONNECTED)))), Report());
					Assert.DoesNotContain(TestProgram.Dialogs.Skip(before), text => text.Contains(BOILER_NAME));
				});
			}
			finally
			{
				TestProgram.ApplicationModelPort(PORT);
			}
		}

		[Fact]
		public void ReadAllReadsEachModelIntoItsView()
		{
			// Start is called outside Run to get the ApplicationModel; its EnableReadAll is saved
			// here and restored in finally.
			ApplicationModel applicationModel = TestProgram.Start().ApplicationModel;
			bool enableReadAll = applicationModel.EnableReadAll;
			try
			{
				TestProgram.Run(() =>
				{
					applicationModel.EnableReadAll = true;
					FindBoiler();
					Menu(TestProgram.Window, "Boiler", "Read all");
					Form progress = null;
					// The progress view counts as done once it shows a Close text; only then are
					// its results read.
					Assert.True(TestProgram.WaitFor(() => null != (progress = Shown("ReadAllProgressView")) && TestProgram.Texts(progress).Contains("Close")), Report());
					// The results are the items of the view's single ListBox; each begins with a
					// model's dictionary name, as the PARAMETER check shows.
					string[] results = Descendants(progress).OfType<ListBox>().Single().Items.Cast<string>().ToArray();
					Assert.Contains(ApplicationExpert.Instance.LanguageDictionary.GetText(ModelIdentifier.PARAMETER) + ": OK", results);
					Assert.All(results, result => Assert.EndsWith(": OK", result));
					// Read all also fills the views: the parameters and failures views are found
					// with Shown, without being opened from the menu.
					Assert.Equal("10", Value(Shown("ParametersView"), "P1"));
					Assert.Equal("11", Value(Shown("FailuresView"), "Failure code"));
					Press(progress, "Close");
					CloseViews();
				});
			}
			finally
			{
				applicationModel.EnableReadAll = enableReadAll;
			}
		}

		[Fact]
		public void TheStatusViewListsTheGatewayReportsThatCameBeforeItAndResetDeviceResetsTheDevice()
		{
			ApplicationModel applicationModel = TestProgram.Start().ApplicationModel;
			// The user level, and through FindBoiler the port, are changed in this test, so both
			// are restored in finally.
			UserLevel level = applicationModel.UserLevel;
			try
			{
				TestProgram.Run(() =>
				{
					applicationModel.UserLevel = UserLevel.EXPERT;
					// The gateway port and boiler name replace FindBoiler's serial defaults.
					FindBoiler("GTW-06 : 127.0.0.1", "Stand-in boiler (gateway)");

					// Boiler > Reset device...: the gateway says the device was reset.
					Menu(TestProgram.Window, "Boiler", "Reset device...");
					Form reset = Shown("ResetDeviceView");
					Assert.NotNull(reset);
					Press(reset, Text(DICTIONARY_TAG.TEXT_MENU_RESET));
					MessageModel message = null;
					// The gateway's answer arrives as a MessageModel in the ModelCache; the wait
					// ends once its text starts with "Device 0 was reset".
					Assert.True(TestProgram.WaitFor(() => null != (message = TestProgram.ModelCache.GetModel(ModelIdentifier.MESSAGE) as MessageModel)
						&& message.Message.StartsWith("Device 0 was reset")), Report());

					// Tools > Status... lists the reports of the finding, as the gateway gave them.
					Menu(TestProgram.Window, "Tools", Text(DICTIONARY_TAG.TEXT_STATUS) + "...");
					Form status = Shown("StatusView");
					Assert.True(null != status, Report());
					string[] reports = Descendants(status).OfType<ListBox>().Single().Items.Cast<string>().ToArray();
					Assert.Contains("[1] Connecting to gtw06 at 127.0.0.1", reports);
					Assert.Contains("[2] Connected to gtw06 at 127.0.0.1", reports);
					Assert.Contains(TestProgram.Texts(status), text => text.StartsWith("Device 0 was reset"));
					status.Hide();
				});
			}
			finally
			{
				applicationModel.UserLevel = level;
				TestProgram.ApplicationModelPort(PORT);
			}
		}

		[Fact]
		public void TheServiceCodeAndDfDuViewsShowWhatTheBoilerHoldsAfterASend()
		{
			ApplicationModel applicationModel = TestProgram.Start().ApplicationModel;
			UserLevel level = applicationModel.UserLevel;
			StandInBoiler.Restart("zalsarel");
			try
			{
				TestProgram.Run(() =>
				{
					applicationModel.UserLevel = UserLevel.SERVICE;
					// A null item takes the view as soon as it is shown; the Zalsarel name is what
					// the find must report.
					Form identification = OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_IDENTIFICATION), "IdentificationsView", null, "Stand-in boiler (Zalsarel)");
					Menu(identification, Text(DICTIONARY_TAG.TEXT_SERVICECODE_MENU));
					Form view = null;
					// The service code view is opened from the identification view's menu and
					// awaited until it shows code 7.
					Assert.True(TestProgram.WaitFor(() => null != (view = Shown("ServiceCodeView")) && "7" == Value(view, "Service code")), Report());
					// a code beyond the limits (a byte would keep 44) is refused, and nothing is sent
					int before = TestProgram.Dialogs.Count;
					Descendants(view).OfType<TextBox>().Single().Text = "300";
					Press(view, Text(DICTIONARY_TAG.TEXT_MENU_SEND_TO_DEVICE));
					// The refusal dialog names the typed value and the allowed range 0 .. 255.
					Assert.Contains(TestProgram.Dialogs.Skip(before), text => text.Contains("300") && text.Contains("0 .. 255"));
					Descendants(view).OfType<TextBox>().Single().Text = "9";
					Press(view, Text(DICTIONARY_TAG.TEXT_MENU_SEND_TO_DEVICE));
					Assert.True(TestProgram.WaitFor(() => "9" == Value(view, "Service code")), Report());

					// The parameters view is opened only when Shown finds none already visible.
					Form parameters = Shown("ParametersView") ?? OpenFromBoilerMenu(Text(DICTIONARY_TAG.TEXT_PARAMETERS), "ParametersView", null, "Stand-in boiler (Zalsarel)");
					Menu(parameters, Text(DICTIONARY_TAG.TEXT_SET_DFDU));
					Assert.True(TestProgram.WaitFor(() => null != (view = Shown("DfDuView")) && "1" == Value(view, "dU")), Report());
					before = TestProgram.Dialogs.Count;
					// Edit answers the refusal and then cancels the editor that stays open, so no
					// dF is sent.
					Edit(Row(view, "dF"), "300");
					Assert.Contains(TestProgram.Dialogs.Skip(before), text => text.Contains("300") && text.Contains("0 .. 255"));
					DataComponentControl row = Row(view, "dU");
					Edit(row, "2");
					Press(view, Text(DICTIONARY_TAG.TEXT_MENU_SEND_TO_DEVICE));
					// the rows are made again from what the boiler gives back
					Assert.True(TestProgram.WaitFor(() => row.IsDisposed && "2" == Value(view, "dU") && "4" == Value(view, "dF")), Report());
					CloseViews();
				});
			}
			finally
			{
				applicationModel.UserLevel = level;
				StandInBoiler.Restart();
			}
		}

		/// <summary>
		/// Menu and view texts come from the program's language dictionary, so tests look them up
		/// by tag instead of writing them out.
		/// </summary>
		private static string Text(DICTIONARY_TAG tag)
		{
			return ApplicationExpert.Instance.LanguageDictionary.GetText(tag);
		}

		/// <summary>
		/// Finds the stand-in boiler from the window's menu, as a user starts.
		/// </summary>
		internal static void FindBoiler(string port = PORT, string boilerName = BOILER_NAME)
		{
			// The port is set on the ApplicationModel before each find, so a port left by another
			// test does not decide where this find looks.
			TestProgram.ApplicationModelPort(port);
			// Only dialogs raised after the click count, so a found message left by an earlier
			// find cannot end the wait.
			int before = TestProgram.Dialogs.Count;
			Menu(TestProgram.Window, "Boiler", "Find boiler");
			Assert.True(TestProgram.WaitFor(() => TestProgram.Dialogs.Skip(before).Any(text => text.Contains(boilerName))), Report());
		}

		/// <summary>
		/// Finds the boiler, clicks the view's item of the Boiler menu and waits until the view
		/// shows the item named.
		/// </summary>
		private static Form OpenFromBoilerMenu(string menuText, string viewType, string item, string boilerName = BOILER_NAME)
		{
			FindBoiler(PORT, boilerName);
			Menu(TestProgram.Window, "Boiler", menuText);
			Form view = null;
			// The wait ends once the view is visible and, unless item is null, has a row showing
			// item; a view still building its rows keeps the wait going.
			Assert.True(TestProgram.WaitFor(() => null != (view = Shown(viewType)) && (null == item || null != Row(view, item))), Report());
			return view;
		}

		private static void CloseViews()
		{
			// With no views open there is nothing to close, so the menu click is skipped.
			if (!TestProgram.GuiControl.ViewManager.HasViews)
			{
				return;
			}
			Menu(TestProgram.Window, "Tools", "Close all views");
			Assert.True(TestProgram.WaitFor(() => !TestProgram.GuiControl.ViewManager.HasViews));
		}

		/// <summary>
		/// Clicks the value of a row, types the value into the editor that opens and answers OK;
		/// an editor that refuses the value and stays open is then cancelled.
		/// </summary>
		private static void Edit(DataComponentControl row, string value)
		{
			// typed records whether the editor has already been given the value: the first call
			// fills it in and schedules OK, and a later editor means the value was refused and the
			// editor stayed open.
			bool typed = false;
			TestProgram.DialogAnswer = form =>
			{
				// Returning false leaves forms other than the editor to be handled outside this
				// handler.
				if (!(form is DataCollectionItemEditor))
				{
					return false;
				}
				if (typed)
				{
					form.Close();
					return true;
				}
				typed = true;
				Descendants(form).OfType<TextBox>().Single().Text = value;
				// pressed after this answer returns, so that the message of a refusal is answered too
				form.BeginInvoke((Action)(() => Press(form, "OK")));
				return true;
			};
			try
			{
				// The value is the row's last Label; OnClick is protected, so it is invoked by
				// reflection to open the editor as a click would.
				Label valueLabel = Descendants(row).OfType<Label>().Last();
				typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(valueLabel, new object[] { EventArgs.Empty });
			}
			finally
			{
				// Cleared in finally so that later dialogs in the test are not answered by this
				// editor handler.
				TestProgram.DialogAnswer = null;
			}
		}

		private static Form Shown(string viewType)
		{
			// Views are matched by type name; hidden or disposed forms of that type are passed
			// over.
			return Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == viewType && form.Visible && !form.IsDisposed);
		}

		private static IEnumerable<TabPage> Pages(Control view)
		{
			// Pages of every TabControl in the view; the sequence is empty when there are none, as
			// after a reset.
			return Descendants(view).OfType<TabControl>().SelectMany(tabs => tabs.TabPages.Cast<TabPage>());
		}

		/// <summary>
		/// The row of a view that shows the code or the name.
		/// </summary>
		private static DataComponentControl Row(Control view, string codeOrName)
		{
			// Only a row's first two texts (code and name) are matched, so a value equal to a name
			// cannot pick the wrong row; disposed rows left by a rebuild are skipped.
			return Descendants(view).OfType<DataComponentControl>().FirstOrDefault(row => !row.IsDisposed && TestProgram.Texts(row).Take(2).Contains(codeOrName));
		}

		/// <summary>
		/// The value a row of the view shows: its last text (code, name, value).
		/// </summary>
		private static string Value(Control view, string codeOrName)
		{
			DataComponentControl row = Row(view, codeOrName);
			// Null when no such row exists yet, which lets waits poll on the value.
			return null == row ? null : TestProgram.Texts(row).Last();
		}

		private static List<string> Values(Control view)
		{
			// One string per row with its texts joined by spaces, so two lists are equal only if
			// every row's code, name and value match.
			return Descendants(view).OfType<DataComponentControl>().Select(row => string.Join(" ", TestProgram.Texts(row))).ToList();
		}

	}
}
