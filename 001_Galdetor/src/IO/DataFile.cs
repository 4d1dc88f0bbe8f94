/*
 * Carries the contents of one data file: file type, boiler identifier, application model,
 * identification and data models, message model and per-device raw configurations. All parts are
 * set through plain properties after construction, so a new instance has only its file type and an
 * empty raw configuration set. IsValid and Equals then judge the filled object.
 */
using Galdetor.Data;
using Galdetor.Model;
namespace Galdetor.IO
{
	public class DataFile
	{
		private FileType fileType;
		private IBoilerIdentifier boilerIdentifier;
		private ApplicationModel applicationModel;
		private DataModel[] dataModels;
		private DataModel[] identificationModels;
		private MessageModel messageModel;
		private RawConfigurations rawConfigurations = new RawConfigurations();

		public FileType FileType {
			get {
				return fileType;
			}
			set {
				fileType = value;
			}
		}
		
		public ApplicationModel ApplicationModel {
			get {
				return applicationModel;
			}
			set {
				applicationModel = value;
			}
		}
		
		public IBoilerIdentifier BoilerIdentifier {
			get {
				return boilerIdentifier;
			}
			set {
				boilerIdentifier = value;
			}
		}
		
		public DataModel[] IdentificationModels {
			get {
				return identificationModels;
			}
			set {
				identificationModels = value;
			}
		}
		
		public DataModel[] DataModels {
			get {
				return dataModels;
			}
			set {
				dataModels = value;
			}
		}
		
		public MessageModel MessageModel {
			get {
				return messageModel;
			}
			set {
				messageModel = value;
			}
		}
		
		public RawConfigurations RawConfigurations {
			get {
				return rawConfigurations;
			}
			set {
				rawConfigurations = value;
			}
		}

		
		public DataFile(ModelIdentifier modelIdentifier)
		{
			fileType = FileType.GetFileType(modelIdentifier);
		}
		
		public DataFile(FileType fileType)
		{
			this.fileType = fileType;
		}

		/// <summary>
		/// An EEPROM model identifier on the file type is enough by itself. Otherwise the file
		/// type, boiler identifier and identification models must be set, and DataModels must hold
		/// at least one model.
		/// </summary>
		public bool IsValid()
		{
			return (fileType != null && fileType.ModelIdentifier is EepromModelIdentifier ||
				(fileType != null && boilerIdentifier != null && identificationModels != null && dataModels != null &&
				 dataModels.Length > 0));
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) {
				return false;
			}
			if (base.Equals(obj)) {
				return true;
			}
			// Equal means the same boiler identifier plus same-length data model arrays whose
			// model and device identifiers match index by index. Model contents are not compared,
			// and a null array on either side gives false.
			DataFile file = obj as DataFile;
			if (file != null && object.Equals(boilerIdentifier, file.boilerIdentifier) && dataModels != null && file.dataModels != null && dataModels.Length == file.dataModels.Length) {
				for (int index = 0; index < DataModels.Length; index++) {
					if (dataModels[index].ModelIdentifier != file.dataModels[index].ModelIdentifier ||
					   dataModels[index].DeviceIdentifier != file.dataModels[index].DeviceIdentifier) {
						return false;
					}
				}
				return true;
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
