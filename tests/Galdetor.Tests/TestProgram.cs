using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Galdetor.Framework;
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
