using Galdetor.Communication;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Framework.Log;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Framework
{
	/// <summary>
	/// The one place the program's parts are reached through. Main fills it in the order the
	/// parts are built.
	/// </summary>
	public class ApplicationExpert
	{
		private static readonly ApplicationExpert instance = new ApplicationExpert();

		public static ApplicationExpert Instance
		{
			get { return instance; }
		}

		private ApplicationExpert()
		{
		}

		public ILog Logger { get; set; }

		public ApplicationSettings ApplicationSettings { get; set; }

		public ApplicationModel ApplicationModel { get; set; }

		public LanguageDictionary LanguageDictionary { get; set; }

		public IModelCache ModelCache { get; set; }

		public IFileManager FileManager { get; set; }

		public PropertyService PropertyService { get; set; }

		public BoilerIdentifierBuilder BoilerIdentifierBuilder { get; set; }

		public StartupHelper StartupHelper { get; set; }

		public TimerService TimerService { get; private set; }

		public ConfigurationCache ConfigurationCache { get; private set; }

		public CommunicationManager CommunicationManager { get; private set; }

		public CommunicationServiceClient CommunicationServiceClient { get; private set; }

		public ApplicationControl ApplicationControl { get; private set; }

		public UserLevel UserLevel
		{
			get { return ApplicationModel.UserLevel; }
		}

		public LanguageName LanguageName
		{
			get { return ApplicationModel.LanguageName; }
		}

		/// <summary>
		/// Builds the program's parts in the order their constructors need them: the application
		/// model from the settings (the -p option sets its port), the files, the language, the
		/// services, the caches, the boiler communication and the application control. False when
		/// no language was chosen on the first start.
		/// </summary>
		public bool Initialize(StartupHelper startupHelper, ApplicationSettings applicationSettings)
		{
			if (null == Logger)
			{
				Logger = new FileLogger("Galdetor");
			}
			StartupHelper = startupHelper;
			ApplicationSettings = applicationSettings;
			ApplicationModel = new ApplicationModel(applicationSettings);
			if (startupHelper.HasCommand(StartupCommand.Port))
			{
				ApplicationModel.BoilerConnectionString = (string)startupHelper.GetCommandValue(StartupCommand.Port);
			}

			FileManager fileManager = new FileManager(ApplicationModel);
			FileManager = fileManager;
			LanguageDictionary = new LoadLanguageHelper(ApplicationModel, fileManager).LoadLanguageDictionary();
			if (null == LanguageDictionary)
			{
				return false;
			}

			TimerService = new TimerService();
			PropertyService = new PropertyService(TimerService);
			ConfigurationCache = new ConfigurationCache(fileManager, LanguageDictionary);
			ModelCache modelCache = new ModelCache(ApplicationModel, ConfigurationCache);
			ModelCache = modelCache;
			BoilerIdentifierBuilder = new BoilerIdentifierBuilder(ConfigurationCache, fileManager, LanguageDictionary);
			fileManager.LateInitialize(PropertyService, modelCache, BoilerIdentifierBuilder);

			CommunicationManager = new CommunicationManager(BoilerIdentifierBuilder, PropertyService);
			CommunicationServiceClient = new CommunicationServiceClient();
			ApplicationControl = new ApplicationControl(fileManager, modelCache, PropertyService, CommunicationServiceClient, ConfigurationCache, CommunicationManager);
			PropertyService.RegisterPropertyListener(ApplicationControl, Property.REQUEST_TIMER_EVENT);
			PropertyService.RegisterPropertyListener(ApplicationControl, Property.CONNECTION_STATE);
			return true;
		}

		/// <summary>
		/// Writes the settings of the application model to the settings store and saves it; after
		/// that the program no longer counts as started for the first time.
		/// </summary>
		public void SaveApplicationSettings(DataType settingsType)
		{
			ApplicationModel.Synchronize(settingsType == DataType.ApplicationFile ? DataType.Language : DataType.SettingsStorage);
			ApplicationSettings.FirstTime = false;
			ApplicationSettings.Save();
		}
	}
}
