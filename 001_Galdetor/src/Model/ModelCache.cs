/*
 * Keeps the program's models in three dictionaries: single models by identifier, data models by
 * identifier and device, and listener lists by identifier. Writers such as ChangeModel,
 * RemoveDataModel(s), ClearCache and UpdateStatusReport change the dictionaries under cacheLock,
 * then tell the listeners of that identifier once the lock is released. Configuration models are
 * not held here; they are passed through from ConfigurationCache, and the collection models pair
 * them with the stored data. The boiler state model is never stored; it is rebuilt from the sample
 * rows on each request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.IO;

namespace Galdetor.Model
{
	/// <summary>
	/// The one store of models: the application model, the data models of each device, the
	/// current boiler, and the models of messages, events, sample views and status reports.
	/// Reads and writes come from the worker thread and the UI thread, so they lock.
	/// </summary>
	public class ModelCache : IModelCache
	{
		/// <summary>
		/// Guards models, dataModels and listeners; boilerIdentifier and the two flags are read and
		/// written without it.
		/// </summary>
		private readonly object cacheLock = new object();
		private readonly ConfigurationCache configurationCache;
		/// <summary>
		/// Holds the application model from the constructor on; ChangeModel reads the sample
		/// capacity from it.
		/// </summary>
		private readonly Dictionary<ModelIdentifier, Model> models = new Dictionary<ModelIdentifier, Model>();
		/// <summary>
		/// An inner dictionary is created when the first data model of an identifier arrives in
		/// ChangeModel, and dropped by RemoveDataModels and ClearCache.
		/// </summary>
		private readonly Dictionary<ModelIdentifier, Dictionary<DeviceIdentifier, DataModel>> dataModels = new Dictionary<ModelIdentifier, Dictionary<DeviceIdentifier, DataModel>>();
		private readonly Dictionary<ModelIdentifier, List<IModelListener>> listeners = new Dictionary<ModelIdentifier, List<IModelListener>>();
		/// <summary>
		/// Set only through ChangeBoilerIdentifier; until then no default device can be chosen when
		/// a null device is passed.
		/// </summary>
		private IBoilerIdentifier boilerIdentifier;
		private bool discovering;
		private bool showStatusScreen;

		public event PropertyChangedEventHandler PropertyChanged;

		public ModelCache(ApplicationModel applicationModel, ConfigurationCache configurationCache)
		{
			this.configurationCache = configurationCache;
			models[ModelIdentifier.APPLICATION] = applicationModel;
		}

		public IBoilerIdentifier BoilerIdentifier
		{
			get { return boilerIdentifier; }
		}

		public bool Discovering
		{
			get { return discovering; }
			set
			{
				// The event is raised on every set, even when the value does not change, and on
				// the setter's thread.
				discovering = value;
				OnPropertyChanged("Discovering");
			}
		}

		public bool ShowStatusScreen
		{
			get { return showStatusScreen; }
			set
			{
				showStatusScreen = value;
				OnPropertyChanged("ShowStatusScreen");
			}
		}

		/// <summary>
		/// The stored model; BOILER_STATE is made from the sample row at the time its identifier
		/// carries (the newest row when none is set).
		/// </summary>
		public Model GetModel(ModelIdentifier modelIdentifier)
		{
			// BOILER_STATE is never stored, so it is built anew outside the lock; the time comes
			// from the static BOILER_STATE identifier, not from the one passed in.
			if (ModelIdentifier.BOILER_STATE.Equals(modelIdentifier))
			{
				return GetBoilerStateModel(((ModelTimeIdentifier)ModelIdentifier.BOILER_STATE).Time);
			}
			lock (cacheLock)
			{
				Model model;
				models.TryGetValue(modelIdentifier, out model);
				return model;
			}
		}

		public DataModel GetDataModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			lock (cacheLock)
			{
				Dictionary<DeviceIdentifier, DataModel> deviceModels;
				DataModel dataModel = null;
				// A null device gives null, as does an identifier or a device without a stored
				// model.
				if (null != deviceIdentifier && dataModels.TryGetValue(modelIdentifier, out deviceModels))
				{
					deviceModels.TryGetValue(deviceIdentifier, out dataModel);
				}
				return dataModel;
			}
		}

		public DataModel[] GetDataModels(ModelIdentifier modelIdentifier)
		{
			lock (cacheLock)
			{
				Dictionary<DeviceIdentifier, DataModel> deviceModels;
				if (dataModels.TryGetValue(modelIdentifier, out deviceModels))
				{
					// Returns a copy, so callers can enumerate it while other threads change the
					// cache; the result is an empty array, not null, when nothing is stored.
					return new List<DataModel>(deviceModels.Values).ToArray();
				}
				return new DataModel[0];
			}
		}

		public ConfigurationModel GetConfigurationModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			return configurationCache.GetConfigurationModel(modelIdentifier, deviceIdentifier);
		}

		public ConfigurationModel[] GetConfigurationModels(ModelIdentifier modelIdentifier)
		{
			return configurationCache.GetConfigurationModels(modelIdentifier);
		}

		/// <summary>
		/// The samples of all devices with their configurations.
		/// </summary>
		public IDataCollectionModel GetDataCollectionModel(ModelIdentifier modelIdentifier)
		{
			return new SampleCollectionModel(GetDataModels(modelIdentifier), configurationCache.GetConfigurationModels(modelIdentifier));
		}

		/// <summary>
		/// The model of a device (the boiler's default device when null) with its configuration;
		/// null when either is missing.
		/// </summary>
		public IDataCollectionModel GetDataCollectionModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			// With a null device and no boiler yet, the null passes on and GetDataModel returns
			// null, so the whole result is null.
			if (null == deviceIdentifier && null != boilerIdentifier)
			{
				deviceIdentifier = boilerIdentifier.GetDefaultDevice(modelIdentifier);
			}
			ConfigurationModel configurationModel = GetConfigurationModel(modelIdentifier, deviceIdentifier);
			DataModel dataModel = GetDataModel(modelIdentifier, deviceIdentifier);
			if (null == configurationModel || null == dataModel)
			{
				return null;
			}
			return new DataCollectionModel(configurationModel, dataModel);
		}

		public UserConfigurationModel GetUserConfigurationModel(ModelIdentifier modelIdentifier)
		{
			// A user configuration stored through ChangeModel takes precedence over the one held
			// by the configuration cache.
			UserConfigurationModel model = GetModel(modelIdentifier) as UserConfigurationModel;
			return model ?? configurationCache.GetUserConfigurationModel(modelIdentifier);
		}

		/// <summary>
		/// Stores the model and tells its listeners. Sample data is added to the device's sample
		/// model, which keeps the newest rows up to the application's sample capacity.
		/// </summary>
		public void ChangeModel(Model model)
		{
			lock (cacheLock)
			{
				DataModel dataModel = model as DataModel;
				// A model that is not a data model replaces the one stored for its identifier.
				if (null == dataModel)
				{
					models[model.ModelIdentifier] = model;
				}
				else
				{
					Dictionary<DeviceIdentifier, DataModel> deviceModels;
					if (!dataModels.TryGetValue(model.ModelIdentifier, out deviceModels))
					{
						deviceModels = new Dictionary<DeviceIdentifier, DataModel>();
						dataModels.Add(model.ModelIdentifier, deviceModels);
					}
					// Sample rows from a device are appended to the SampleModel kept for that
					// device instead of replacing it; a SampleModel passed in replaces the stored
					// one like any other data model.
					if (ModelIdentifier.SAMPLE.Equals(model.ModelIdentifier) && !(model is SampleModel))
					{
						DataModel stored;
						if (!deviceModels.TryGetValue(dataModel.DeviceIdentifier, out stored))
						{
							// The application model stored in the constructor supplies the
							// capacity of each new sample model.
							ApplicationModel applicationModel = (ApplicationModel)models[ModelIdentifier.APPLICATION];
							stored = new SampleModel(dataModel.DeviceIdentifier, applicationModel.SampleDataCapacity);
							deviceModels.Add(dataModel.DeviceIdentifier, stored);
						}
						((SampleModel)stored).AddSampleData(dataModel);
					}
					else
					{
						deviceModels[dataModel.DeviceIdentifier] = dataModel;
					}
				}
			}
			// Listeners are told only after the lock is released; see NotifyModelListeners.
			NotifyModelListeners(model.ModelIdentifier);
		}

		public void ChangeBoilerIdentifier(IBoilerIdentifier boilerIdentifier)
		{
			this.boilerIdentifier = boilerIdentifier;
		}

		public void ChangeRawConfiguration(RawConfigurations rawConfigurations)
		{
			configurationCache.setRawConfiguration(rawConfigurations);
		}

		/// <summary>
		/// Drops all data models, before a new boiler is set.
		/// </summary>
		public void ClearCache()
		{
			List<ModelIdentifier> cleared;
			lock (cacheLock)
			{
				// The identifiers are copied before clearing so that each one's listeners can be
				// told outside the lock; single models, such as the application and status report
				// models, stay.
				cleared = new List<ModelIdentifier>(dataModels.Keys);
				dataModels.Clear();
			}
			foreach (ModelIdentifier modelIdentifier in cleared)
			{
				NotifyModelListeners(modelIdentifier);
			}
		}

		public void RemoveDataModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
		{
			lock (cacheLock)
			{
				Dictionary<DeviceIdentifier, DataModel> deviceModels;
				if (dataModels.TryGetValue(modelIdentifier, out deviceModels))
				{
					// Listeners are told even when no model was stored for the device.
					deviceModels.Remove(deviceIdentifier);
				}
			}
			NotifyModelListeners(modelIdentifier);
		}

		public void RemoveDataModels(ModelIdentifier modelIdentifier)
		{
			lock (cacheLock)
			{
				dataModels.Remove(modelIdentifier);
			}
			NotifyModelListeners(modelIdentifier);
		}

		public void RegisterModelListener(IModelListener modelListener, ModelIdentifier modelIdentifier)
		{
			lock (cacheLock)
			{
				List<IModelListener> modelListeners;
				// Each identifier gets its own list on its first registration; registering the
				// same listener twice keeps one entry, so it is told only once.
				if (!listeners.TryGetValue(modelIdentifier, out modelListeners))
				{
					modelListeners = new List<IModelListener>();
					listeners.Add(modelIdentifier, modelListeners);
				}
				if (!modelListeners.Contains(modelListener))
				{
					modelListeners.Add(modelListener);
				}
			}
		}

		public void UnregisterModelListener(IModelListener modelListener, ModelIdentifier modelIdentifier)
		{
			lock (cacheLock)
			{
				List<IModelListener> modelListeners;
				if (listeners.TryGetValue(modelIdentifier, out modelListeners))
				{
					modelListeners.Remove(modelListener);
				}
			}
		}

		public void UpdateStatusReport(StatusReport statusReport)
		{
			lock (cacheLock)
			{
				Model model;
				// The first report creates the model and later reports are appended to its list,
				// so reports accumulate until ChangeModel replaces the model.
				if (models.TryGetValue(ModelIdentifier.STATUSREPORT, out model))
				{
					((StatusReportModel)model).StatusReports.Add(statusReport);
				}
				else
				{
					models[ModelIdentifier.STATUSREPORT] = new StatusReportModel(statusReport);
				}
			}
			NotifyModelListeners(ModelIdentifier.STATUSREPORT);
		}

		public void UpdateMessageReport(MessageReport messageReport)
		{
			// Goes through ChangeModel, which stores the message model and tells its listeners.
			ChangeModel(new MessageModel(messageReport.Message));
		}

		private BoilerStateModel GetBoilerStateModel(long time)
		{
			// Builds one device state per BOILER_STATE configuration, in the order the
			// configuration cache returns them.
			List<DeviceStateModel> deviceStateModels = new List<DeviceStateModel>();
			foreach (ConfigurationModel configurationModel in configurationCache.GetConfigurationModels(ModelIdentifier.BOILER_STATE))
			{
				DataModel sampleModel = GetDataModel(ModelIdentifier.SAMPLE, configurationModel.DeviceIdentifier);
				DataModel stateModel = new DataModel(ModelIdentifier.BOILER_STATE, configurationModel.DeviceIdentifier);
				// A device without sample rows gets an empty state model instead of being left
				// out.
				if (null != sampleModel && sampleModel.Count > 0)
				{
					long rowId = sampleModel.GetRowId(sampleModel.Count - 1);
					// A time of 0 means the newest row, and a time past the newest row also keeps
					// it, so GetNearestKey is only asked about times inside the recorded range.
					// With rows at 100, 200 and 300, a time of 250 looks up the nearest key, while
					// 400 or 0 uses 300.
					if (0 != time && time <= rowId)
					{
						rowId = sampleModel.GetNearestKey(time);
					}
					// The data of the chosen row is copied into the state model under key 0.
					stateModel.AddData(0L, sampleModel.GetData(rowId));
				}
				string name = configurationModel.DeviceIdentifier.DeviceType.ToString();
				// The CANopen protocol gets its own device state model; other protocols, and the
				// case of no boiler yet, use the plain one.
				if (null != boilerIdentifier && BoilerType.CANOPEN_PROTOCOL_NR == boilerIdentifier.BoilerType.ProtocolNumber)
				{
					deviceStateModels.Add(new CANopenDeviceStateModel(configurationModel, stateModel, name));
				}
				else
				{
					deviceStateModels.Add(new DeviceStateModel(configurationModel, stateModel, name));
				}
			}
			return new BoilerStateModel(deviceStateModels.ToArray());
		}

		private void NotifyModelListeners(ModelIdentifier modelIdentifier)
		{
			List<IModelListener> modelListeners;
			lock (cacheLock)
			{
				if (!listeners.TryGetValue(modelIdentifier, out modelListeners))
				{
					return;
				}
				// The list is copied under the lock and the listeners are called outside it, on
				// the caller's thread. A listener can then read the cache, or register and
				// unregister, without deadlock and without changing the list being walked.
				modelListeners = new List<IModelListener>(modelListeners);
			}
			foreach (IModelListener modelListener in modelListeners)
			{
				modelListener.OnModelChangeEvent(modelIdentifier);
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local so that an unsubscribe between the null check and
			// the call cannot leave it null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (null != handler)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
