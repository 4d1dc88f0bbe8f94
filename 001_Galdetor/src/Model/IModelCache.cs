using System.ComponentModel;
using Galdetor.Data;

namespace Galdetor.Model
{
	/// <summary>
	/// Holds the models of the program and tells the listeners of a model when it changes.
	/// PropertyChanged is raised for Discovering and ShowStatusScreen on every set.
	/// </summary>
	public interface IModelCache : INotifyPropertyChanged
	{
		IBoilerIdentifier BoilerIdentifier { get; }
		bool Discovering { get; set; }
		bool ShowStatusScreen { get; set; }
		Model GetModel(ModelIdentifier modelIdentifier);
		DataModel GetDataModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier);
		DataModel[] GetDataModels(ModelIdentifier modelIdentifier);
		ConfigurationModel GetConfigurationModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier);
		IDataCollectionModel GetDataCollectionModel(ModelIdentifier modelIdentifier);
		IDataCollectionModel GetDataCollectionModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier);
		void RegisterModelListener(IModelListener modelListener, ModelIdentifier modelIdentifier);
		void UnregisterModelListener(IModelListener modelListener, ModelIdentifier modelIdentifier);
		void RemoveDataModels(ModelIdentifier modelIdentifier);
		void UpdateStatusReport(StatusReport statusReport);
		void UpdateMessageReport(MessageReport messageReport);
	}
}
