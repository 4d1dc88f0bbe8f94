using System;
using System.Threading;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Gui;
using Galdetor.IO;

namespace Galdetor
{
    /// <summary>
    /// The start of Galdetor.exe: reads the command line, builds the program's parts, runs the
    /// main window and takes the parts down again when it closes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Options: -h shows the help, -p PORT sets the port, -f FILE and -b FILE record into that
        /// file, a single file argument opens it.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            StartupHelper startupHelper;
            try
            {
                startupHelper = new StartupHelper(args);
            }
            catch (Exception)
            {
                // An option without its value, or one given twice.
                ShowHelp();
                return;
            }
            if (startupHelper.HasCommand(StartupCommand.Help))
            {
                ShowHelp();
                return;
            }

            ApplicationExpert expert = ApplicationExpert.Instance;
            if (!expert.Initialize(startupHelper, new ApplicationSettings()))
            {
                // No language was chosen on the first start.
                return;
            }

            GuiControl guiControl = new GuiControl(expert.ApplicationControl, expert.ModelCache, expert.PropertyService, expert.LanguageDictionary);
            GaldetorMainView mainView = new GaldetorMainView(guiControl, expert.ModelCache, expert.PropertyService, expert.LanguageDictionary);

            // The startup timer then reads the command line (-f, -b, a file to open) and checks
            // for updates; the request timer passes the boiler's answers on.
            expert.TimerService.Start();
            try
            {
                Application.Run(mainView);
            }
            finally
            {
                Shutdown(guiControl);
            }
        }

        /// <summary>
        /// Takes the parts down in the order they need: stops recording, saves the settings,
        /// closes the connection to the boiler, ends the waiting for answers, stops the timers
        /// and the worker thread (so that the process ends) and removes the temporary files.
        /// </summary>
        public static void Shutdown(GuiControl guiControl)
        {
            ApplicationExpert expert = ApplicationExpert.Instance;
            if (guiControl != null)
            {
                TryStep("stop sampling", delegate { guiControl.StopSampling(); });
            }
            TryStep("save settings", delegate { expert.SaveApplicationSettings(DataType.APPLICATION_SETTINGS); });
            if (expert.ApplicationControl != null)
            {
                TryStep("close the boiler connection", delegate { expert.ApplicationControl.DisposeBoilerController(); });
                expert.ApplicationControl.IsRunning = false;
            }
            if (expert.TimerService != null)
            {
                TryStep("stop the timers", delegate { expert.TimerService.Stop(); });
            }
            if (expert.CommunicationServiceClient != null)
            {
                TryStep("stop the communication", delegate { expert.CommunicationServiceClient.Stop(); });
            }
            FileManager fileManager = expert.FileManager as FileManager;
            if (fileManager != null)
            {
                TryStep("remove temporary files", delegate { fileManager.Dispose(); });
            }
        }

        /// <summary>
        /// One step of the take-down; a failing step is logged and the next one still runs.
        /// </summary>
        private static void TryStep(string step, ThreadStart action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (ApplicationExpert.Instance.Logger != null)
                {
                    ApplicationExpert.Instance.Logger.Error("Shutdown, " + step + ": " + e.Message, e);
                }
            }
        }

        private static void ShowHelp()
        {
            string helpText = new StartupHelper(new string[] { "-h" }).GetCommandValue(StartupCommand.Help) as string;
            Console.WriteLine(helpText);
            MessageBox.Show(helpText, "Galdetor", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (ApplicationExpert.Instance.Logger != null)
            {
                ApplicationExpert.Instance.Logger.Error(e.Exception.Message, e.Exception);
            }
            Console.Error.WriteLine(e.Exception);
            MessageBox.Show(e.Exception.Message, "Galdetor", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
