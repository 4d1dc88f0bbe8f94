using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Gui;
using Galdetor.IO;
using Galdetor.Model;
using Xunit;

namespace Galdetor.Tests
{
	/// <summary>
	/// Starts the program's core once, as Main does, on a thread of its own that runs the message
	/// loop (the program's timers tick there), with the per-user folder in a temporary folder and
	/// the first-start language question answered. Tests that wait for the boiler run their steps
	/// on that thread.
	/// </summary>
	public static class TestProgram
	{
		private static readonly object startLock = new object();
		private static Control uiThread;

		/// <summary>
		/// The answers ApplicationControl gave its listeners, as the window would get them.
		/// </summary>
		public static readonly System.Collections.Generic.List<BoilerEventArgs> Answers = new System.Collections.Generic.List<BoilerEventArgs>();

		public static readonly string UserDirectory = Path.Combine(Path.GetTempPath(), "galdetor-tests-" + Guid.NewGuid().ToString("N"));

		public static ApplicationExpert Start()
		{
			lock (startLock)
			{
				if (null == uiThread)
				{
					Exception failure = null;
					ManualResetEvent started = new ManualResetEvent(false);
					Thread thread = new Thread(() =>
					{
						try
						{
							PathSettings.TestUserApplicationDirectory = UserDirectory;
							ApplicationSettings settings = new ApplicationSettings();
							settings.FirstTime = false;
							if (!ApplicationExpert.Instance.Initialize(new StartupHelper(new string[0]), settings))
							{
								throw new InvalidOperationException("no language");
							}
							// The window's part: listen to the answers of the boiler.
							ApplicationControl applicationControl = ApplicationExpert.Instance.ApplicationControl;
							applicationControl.BoilerDataReceived += (sender, e) => Answers.Add(e);
							applicationControl.BoilerError += (sender, e) => Answers.Add(e);
							applicationControl.BoilerChanged += (sender, e) => Answers.Add(e);
							applicationControl.BoilerFileDataReceived += (sender, e) => Answers.Add(e);
							ApplicationExpert.Instance.TimerService.Start();
							uiThread = new Control();
							uiThread.CreateControl();
							IntPtr handle = uiThread.Handle;
						}
						catch (Exception exception)
						{
							failure = exception;
						}
						started.Set();
						if (null == failure)
						{
							Application.Run();
						}
					});
					thread.IsBackground = true;
					thread.SetApartmentState(ApartmentState.STA);
					thread.Start();
					started.WaitOne();
					if (null != failure)
					{
						ExceptionDispatchInfo.Capture(failure).Throw();
					}
				}
				return ApplicationExpert.Instance;
			}
		}

		private static GuiControl guiControl;
		private static GaldetorMainView window;

		/// <summary>
		/// What the dialogs the program showed said (their texts joined), oldest first; each is
		/// answered (OK or Yes) as soon as it is seen, unless DialogAnswer answers it.
		/// </summary>
		public static readonly System.Collections.Generic.List<string> Dialogs = new System.Collections.Generic.List<string>();

		/// <summary>
		/// Answers a dialog itself (filling a file name, say) and returns true; null or false leaves
		/// it to the default answer.
		/// </summary>
		public static Func<Form, bool> DialogAnswer;

		/// <summary>
		/// The main window, made and shown as Main makes it (GuiControl, then GaldetorMainView),
		/// once; made on the program's thread, so use it inside Run.
		/// </summary>
		public static GaldetorMainView Window
		{
			get
			{
				if (null == window)
				{
					ApplicationExpert expert = Start();
					guiControl = new GuiControl(expert.ApplicationControl, expert.ModelCache, expert.PropertyService, expert.LanguageDictionary);
					window = new GaldetorMainView(guiControl, expert.ModelCache, expert.PropertyService, expert.LanguageDictionary);
					System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer();
					dialogs.Interval = 100;
					dialogs.Tick += (sender, e) => AnswerDialogs();
					dialogs.Start();
					window.Show();
				}
				return window;
			}
		}

		public static GuiControl GuiControl
		{
			get { return null == Window ? null : guiControl; }
		}

		private static void AnswerDialogs()
		{
			foreach (Form form in new System.Collections.Generic.List<Form>(Application.OpenForms.Cast<Form>()))
			{
				if (!form.Modal || form == window || form.IsDisposed)
				{
					continue;
				}
				Dialogs.Add(string.Join(" ", Texts(form).ToArray()));
				if (null != DialogAnswer && DialogAnswer(form))
				{
					continue;
				}
				Button answer = form.Controls.OfType<Control>().SelectMany(Descendants).OfType<Button>()
					.FirstOrDefault(button => new[] { "OK", "&OK", "Yes", "&Yes" }.Contains(button.Text));
				if (null != answer)
				{
					answer.PerformClick();
				}
				else
				{
					form.Close();
				}
			}
		}

		/// <summary>
		/// Clicks the menu item of a form's menu that shows the text, as a user does.
		/// </summary>
		public static void Click(Form form, string text)
		{
			ToolStripMenuItem item = form.Controls.OfType<Control>().SelectMany(Descendants).OfType<MenuStrip>()
				.SelectMany(menu => MenuItems(menu.Items)).First(each => each.Text.TrimEnd('.') == text.TrimEnd('.'));
			item.PerformClick();
		}

		private static System.Collections.Generic.IEnumerable<ToolStripMenuItem> MenuItems(ToolStripItemCollection items)
		{
			foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
			{
				yield return item;
				foreach (ToolStripMenuItem child in MenuItems(item.DropDownItems))
				{
					yield return child;
				}
			}
		}

		/// <summary>
		/// The port the boiler is looked for on, as the communication settings set it.
		/// </summary>
		public static void ApplicationModelPort(string port)
		{
			Start().ApplicationModel.BoilerConnectionString = port;
		}

		/// <summary>
		/// The texts a form shows: its title and every control's text.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<string> Texts(Control control)
		{
			// Mono's message box draws its message itself, from the field msgbox_text.
			System.Reflection.FieldInfo message = control.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			return Descendants(control).Select(each => each.Text)
				.Concat(null == message ? new string[0] : new[] { (string)message.GetValue(control) })
				.Where(text => !string.IsNullOrEmpty(text));
		}

		/// <summary>
		/// Opens the menus along the path, as a user does (so they enable their items), and clicks
		/// the last item.
		/// </summary>
		public static void Menu(Form form, params string[] path)
		{
			ToolStripItemCollection items = Descendants(form).OfType<MenuStrip>().First().Items;
			List<ToolStripMenuItem> opened = new List<ToolStripMenuItem>();
			try
			{
				for (int i = 0; i < path.Length; i++)
				{
					ToolStripMenuItem item = items.OfType<ToolStripMenuItem>().FirstOrDefault(each => each.Text == path[i]);
					Assert.True(null != item, "no menu item " + string.Join(" > ", path.Take(i + 1)));
					Assert.True(item.Enabled && item.Available, "menu item not enabled: " + string.Join(" > ", path.Take(i + 1)));
					if (i == path.Length - 1)
					{
						item.PerformClick();
					}
					else
					{
						item.ShowDropDown();
						opened.Insert(0, item);
						items = item.DropDownItems;
					}
				}
			}
			finally
			{
				foreach (ToolStripMenuItem item in opened.Where(each => !each.IsDisposed && each.DropDown.Visible))
				{
					item.HideDropDown();
				}
			}
		}

		/// <summary>
		/// Presses the one button of the form that shows the text, as a user does.
		/// </summary>
		public static void Press(Control form, string text)
		{
			Descendants(form).OfType<Button>().Single(button => button.Text == text).PerformClick();
		}

		/// <summary>
		/// Runs the steps with the file dialog they open answered with the file name.
		/// </summary>
		public static void WithFileName(string fileName, Action steps)
		{
			TestProgram.DialogAnswer = form =>
			{
				Button accept = Descendants(form).OfType<Button>().FirstOrDefault(button => new[] { "&Save", "&Open", "Save", "Open" }.Contains(button.Text));
				ComboBox name = Descendants(form).OfType<ComboBox>().FirstOrDefault(box => box.DropDownStyle == ComboBoxStyle.DropDown);
				if (null == accept || null == name)
				{
					return false;
				}
				name.Text = fileName;
				accept.PerformClick();
				return true;
			};
			try
			{
				steps();
			}
			finally
			{
				TestProgram.DialogAnswer = null;
			}
		}

		public static IEnumerable<Control> Descendants(Control control)
		{
			yield return control;
			foreach (Control child in control.Controls)
			{
				foreach (Control descendant in Descendants(child))
				{
					yield return descendant;
				}
			}
		}

		/// <summary>
		/// What the dialogs said and the open forms show, for a failure message.
		/// </summary>
		public static string Report()
		{
			return "dialogs: " + string.Join(" / ", TestProgram.Dialogs) + "\nforms: "
				+ string.Join("\n", Application.OpenForms.Cast<Form>().Select(form => form.GetType().Name + (form.Visible ? "" : " (hidden)") + ": " + string.Join(" | ", TestProgram.Texts(form).Take(60))));
		}
		/// <summary>
		/// Finds the boiler on the port and connects to it, as the window does after a discovery
		/// (the status bar then makes the boiler's default device the current one).
		/// </summary>
		public static IBoilerIdentifier Connect(string port)
		{
			ApplicationExpert expert = Start();
			expert.ApplicationModel.BoilerConnectionString = port;
			IBoilerIdentifier boilerIdentifier = expert.ApplicationControl.DetermineBoilerIdentifierSynchrone(port);
			Assert.NotNull(boilerIdentifier);
			ModelCache.ClearCache();
			expert.ApplicationControl.ChangeBoilerIdentifier(boilerIdentifier);
			expert.ApplicationControl.SelectBoilerController(boilerIdentifier);
			expert.ApplicationModel.CurrentDevice = boilerIdentifier.GetDefaultDevice(ModelIdentifier.SAMPLE);
			return boilerIdentifier;
		}

		public static ModelCache ModelCache
		{
			get { return (ModelCache)Start().ModelCache; }
		}

		/// <summary>
		/// Runs the steps on the program's thread and hands back their result or exception.
		/// </summary>
		public static T Run<T>(Func<T> steps)
		{
			Start();
			T result = default(T);
			Exception failure = null;
			uiThread.Invoke((MethodInvoker)delegate
			{
				try
				{
					result = steps();
				}
				catch (Exception exception)
				{
					failure = exception;
				}
			});
			if (null != failure)
			{
				ExceptionDispatchInfo.Capture(failure).Throw();
			}
			return result;
		}

		public static void Run(Action steps)
		{
			Run<object>(() => { steps(); return null; });
		}

		/// <summary>
		/// Lets the program's timers and requests run until the condition holds (on the program's
		/// thread); false after the timeout.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int timeoutMilliseconds = 15000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
				{
					return false;
				}
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}
	}

	[CollectionDefinition("Program")]
	public class ProgramCollection
	{
	}
}
