using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using Galdetor.Communication;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;
using Galdetor.Service.Request;

namespace Galdetor.Framework
{
    /// <summary>
    /// The ApplicationControl is responsible for connecting and communicating with a boiler.
    /// It executes requests that are registered by the CommunicationService and responds by firing events or
    /// updates some models.
    /// </summary>
    public class ApplicationControl : IPropertyListener
    {
        private bool continuSampling = true;
        private bool previousSampleRequestSuccesful = true;
        private bool isRunning = true;
        /// <summary>Gets or sets the Connection of the control's connection to the boiler</summary>
        public Connection Connection { get; private set; }

        /// <summary>Occurs when the boiler has sent data</summary>
        public event BoilerEventHandler BoilerDataReceived;
        /// <summary>Occurs when an error occurs while communicating with the boiler</summary>
        public event BoilerEventHandler BoilerError;
        /// <summary>Occurs when the boiler has been (re)discovered</summary>
        public event BoilerEventHandler BoilerChanged;
        /// <summary>Occurs when the boiler has sent data that needs to be saved in a file</summary>
        public event BoilerEventHandler BoilerFileDataReceived;

        private FileManager fileManager;

        private ModelCache modelCache;
        private ConfigurationCache configurationCache;
        private PropertyService propertyService;
        private ApplicationModel applicationModel;
        private ICommunicationService communicationService;
        private BoilerRequestFactory boilerRequestFactory;

        private bool sampling;

        /// <summary>Gets or sets a value indicating if the control is running</summary>
        public bool IsRunning
        {
            get { return isRunning; }
            set { isRunning = value; }
        }

        /// <summary>
        /// Initializes a new Control.
        /// </summary>
        /// <param name="fileManager">The manager of the local files</param>
        /// <param name="modelCache">The cached used to store the boiler data</param>
        /// <param name="propertyService">The service used to notify the PropertyListeners</param>
        /// <param name="communicationService">The service used to handle and execute the BoilerRequests</param>
        /// <param name="configurationCache">The cache used to store the configuration data</param>
        /// <param name="communicationManager">The manager of all the serial/device connections</param>
        /// <exception cref="Galdetor.Communication.CommunicationException">Initializing CommunicationMananger failed</exception>
        public ApplicationControl(FileManager fileManager, ModelCache modelCache, PropertyService propertyService,
            ICommunicationService communicationService, ConfigurationCache configurationCache, CommunicationManager communicationManager)
        {
            this.fileManager = fileManager;
            this.modelCache = modelCache;
            this.propertyService = propertyService;
            this.configurationCache = configurationCache;
            this.boilerRequestFactory = new BoilerRequestFactory(communicationManager, configurationCache);
            this.communicationService = communicationService;

            this.applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);

            this.applicationModel.UserLevelChanged += this.applicationModel_UserLevelChanged;
            this.applicationModel.BoilerConnectionStringChanged += this.applicationModel_BoilerConnectionStringChanged;
        }

        /// <summary>
        /// Discovers the boiler on the boiler connection string.
        /// </summary>
        /// <param name="propertyListener">The listener that executes the request</param>
        /// <param name="userAction">The user action related to the request</param>
        public void DiscoverBoiler(IPropertyListener propertyListener, UserAction userAction)
        {
            // Discovering is only set for as long as the request is being registered. Discovery
            // itself runs asynchronously and finishes after this flag has been cleared.
            modelCache.Discovering = true;
            // The status screen is shown only when the port is a gateway.
            if (CommunicationUtils.IsPortGateway(applicationModel.PortName))
            {
                modelCache.ShowStatusScreen = true;
            }
            BoilerRequest request = boilerRequestFactory.CreateRequestDiscoverBoiler(propertyListener, userAction,
                applicationModel.BoilerConnectionString);
            communicationService.RegisterRequest(request);
            modelCache.Discovering = false;
        }

        /// <summary>
        /// Ask for confirmation to reconnect
        /// </summary>
        /// <returns>True for confirmed</returns>
        public bool ConfirmToCloseWindowsWhileForcingDiscoveryBoiler()
        {
            bool IsConfirmed = true;
            // Connection is only assigned by connection-state events or failures, so it is null
            // until such an event has arrived.
            if (Connection != null && Connection.State == ConnectionState.CONNECTED)
            {
                LanguageDictionary dict = ApplicationExpert.Instance.LanguageDictionary;
                string title = dict.GetText(DICTIONARY_TAG.TEXT_ARE_YOU_SURE);
                // Cancel is the default button, so pressing Enter does not force a rediscovery.
                IsConfirmed = MessageBox.Show(
                    dict.GetText(DICTIONARY_TAG.TEXT_FORCE_REDISCOVER),
                    title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.OK;
            }
            return IsConfirmed;
        }

        public void ForceDiscoverBoiler(IPropertyListener propertyListener, UserAction userAction)
        {
            modelCache.Discovering = true;
            if (CommunicationUtils.IsPortGateway(applicationModel.PortName))
            {
                modelCache.ShowStatusScreen = true;
            }

            BoilerRequest request = boilerRequestFactory.CreateForceRequestDiscoverBoiler(propertyListener, userAction,
                applicationModel.BoilerConnectionString);
            communicationService.RegisterRequest(request);
            modelCache.Discovering = false;
        }

        /// <summary>
        /// Discovers the boiler on the boiler connection string.
        /// </summary>
        /// <param name="propertyListener">The listener that executes the request</param>
        /// <param name="userAction">The user action related to the request</param>
        public void DetermineBoilerIdentifier(IPropertyListener propertyListener, UserAction userAction)
        {
            BoilerRequest request = boilerRequestFactory.CreateRequestDiscoverBoiler(propertyListener, userAction, 
                applicationModel.BoilerConnectionString);
            communicationService.RegisterRequest(request);
        }

        /// <summary>
        /// Discovers the boiler synchrone on the given port name.
        /// </summary>
        /// <param name="portName">The port for discovering the boilercontroller</param>
        /// <returns>The boiler identifier</returns>
        public IBoilerIdentifier DetermineBoilerIdentifierSynchrone(string portName)
        {
            BoilerRequest request = boilerRequestFactory.CreateRequestDiscoverBoiler(null, UserAction.SILENT, portName);
            RegisterAndAwaitRequest(request);
            return request.Response as IBoilerIdentifier;
        }

        /// <summary>
        /// Discovers the boiler synchrone with the applicationModel portname.
        /// </summary>
        public IBoilerIdentifier DetermineBoilerIdentifierSynchrone()
        {
            return DetermineBoilerIdentifierSynchrone(applicationModel.BoilerConnectionString);
        }

        /// <summary>
        /// Get the boiler identifier from the boiler
        /// </summary>
        /// <param name="userAction">The user action related to the request</param>
        public IBoilerIdentifier GetBoilerIdentifier(UserAction userAction)
        {
            BoilerRequest request = boilerRequestFactory.CreateRequestBoilerIdentifier(null, userAction);
            RegisterAndAwaitRequest(request);
            return request.Response as IBoilerIdentifier;
        }

        public void DisposeBoilerController()
        {
            BoilerRequest request = boilerRequestFactory.CreateRequestClose();
            RegisterAndAwaitRequest(request);
        }

        /// <summary>
        /// Returns whether the port is still in use.
        /// </summary>
        public bool IsPortBusy(string portName)
        {
            return CommunicationUtils.IsPortBusy(portName);
        }

        /// <summary>
        /// Gets the data of the model with the given modelIdentifier.
        /// Depending on the user action, the request will be handle asynchrone or synchrone.
        /// </summary>
        /// <param name="modelIdentifier">The identifier of the model to be returned</param>
        /// <param name="checkBoilerIdentifier">Whether to request the BoilerIdentifier first.</param>
        /// <param name="userAction">The user action related to the request</param>
        /// <returns>Whether the requests could be made</returns>
        public bool GetBoilerDataAsync(ModelIdentifier modelIdentifier, bool checkBoilerIdentifier, UserAction userAction)
        {
            bool requestsMade = false;
            // Requesting parameters first clears the message model. Models other than samples are
            // removed up front so that stale values are not shown while the request runs.
            if (ModelIdentifier.PARAMETER.Equals(modelIdentifier))
            {
                modelCache.ChangeModel(new MessageModel());
            }
            if (!ModelIdentifier.SAMPLE.Equals(modelIdentifier))
            {
                this.modelCache.RemoveDataModels(modelIdentifier);
            }
            IBoilerIdentifier boilerIdentifier = modelCache.BoilerIdentifier;
            if (boilerIdentifier != null)
            {
                DeviceIdentifier deviceIdentifier = boilerIdentifier.GetDefaultDevice(modelIdentifier);
                switch (userAction)
                {
                    // Synchronous actions block through RegisterAndAwaitRequest and always check
                    // the boiler identifier. The other actions are only queued.
                    case UserAction.SYNCHRON_POPUP:
                    case UserAction.SYNCHRON_SILENT:
                        requestsMade = GetBoilerDataSynchrone(modelIdentifier, boilerIdentifier, deviceIdentifier, userAction);
                        break;
                    case UserAction.USER_WITH_CONFIRM:
                        // A confirmed user request always re-checks the identifier, except for
                        // samples.
                        if (!ModelIdentifier.SAMPLE.Equals(modelIdentifier))
                        {
                            checkBoilerIdentifier = true;
                        }
                        goto default;
                    default:
                        if (ModelIdentifier.SAMPLE.Equals(modelIdentifier))
                        {
                            BoilerRequest sampleRequest = boilerRequestFactory.CreateRequestSample(
                                boilerIdentifier, deviceIdentifier, checkBoilerIdentifier, userAction);
                            communicationService.RegisterRequest(sampleRequest);
                        }
                        else
                        {
                            BoilerRequest request = boilerRequestFactory.CreateRequestModel(
                                boilerIdentifier, deviceIdentifier, modelIdentifier, checkBoilerIdentifier, userAction);
                            communicationService.RegisterRequest(request);
                        }
                        requestsMade = true;
                        break;
                }
            }
            else
            {
                // Without a known boiler, no request is made and the models for this identifier
                // are cleared, sample models included.
                modelCache.RemoveDataModels(modelIdentifier);
            }
            return requestsMade;
        }
                
        /// <summary>
        /// Sets the data of the model with the given modelIdentifier.
        /// </summary>
        /// <param name="modelIdentifier">The identifier of the model to be set</param>
        /// <returns>Whether the requests could be made</returns>
        public bool SetBoilerData(ModelIdentifier modelIdentifier)
        {
            this.applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);

            // Outside sampling, each write first queues a fresh discovery. Because this is
            // asynchronous, the write below still uses the identifier that is cached now.
            if (!this.sampling)
            {
                DetermineBoilerIdentifier(this, UserAction.USER);
            }

            IBoilerIdentifier boilerIdentifier = modelCache.BoilerIdentifier;
            DataModel model = modelCache.GetDataModel(modelIdentifier, applicationModel.CurrentDevice);
            bool requestsMade;
            // A reset may be sent even when nothing is cached; an empty model is created for the
            // current device.
            if (model == null && ModelIdentifier.RESET_DEVICE == modelIdentifier)
            {
                model = new DataModel(modelIdentifier, applicationModel.CurrentDevice);
            }

            BoilerRequest request = boilerRequestFactory.CreateRequestSetModel(modelCache.BoilerIdentifier, model);
            communicationService.RegisterRequest(request);
            requestsMade = true;

            return requestsMade;
        }

        /// <summary>
        /// Reads the data from the given file
        /// </summary>
        /// <param name="modelIdentifier">The identifier of the model to read</param>
        /// <param name="fileInfo">The file containing the data</param>
        /// <returns>Null when loading the file failed</returns>
        public DataFile ReadDataFile(ModelIdentifier modelIdentifier, FileInfo fileInfo)
        {
            DataFile dataFile = this.fileManager.ReadDataFile(modelIdentifier, fileInfo);
            return dataFile;
        }

        /// <summary>
        /// Reads the events from the given file
        /// </summary>
        /// <param name="fileInfo">The file containing the eventlog</param>
        /// <returns>The event model containing the events read</returns>
        public EventsModel ReadEventsFile(FileInfo fileInfo)
        {
            return this.fileManager.ReadEventsModel(fileInfo);
        }

        /// <summary>
        /// Sets the configurations in the model cache.
        /// </summary>
        /// <param name="rawConfigurations">The configurations to be set</param>
        public void SetConfigurations(RawConfigurations rawConfigurations)
        {
            this.modelCache.ChangeRawConfiguration(rawConfigurations);
        }

        /// <summary>
        /// Loads the data from a datafile within the application.
        /// </summary>
        /// <param name="dataFile">The datafile with all the data for the application</param>
        public void LoadDataFile(DataFile dataFile)
        {
            ModelIdentifier modelIdentifier = dataFile.FileType.ModelIdentifier;
            
            if (dataFile.IdentificationModels != null)
            {
                foreach (DataModel dataModel in dataFile.IdentificationModels)
                {
                    modelCache.ChangeModel(dataModel);
                }
            }
            if (dataFile.MessageModel != null)
            {
                modelCache.ChangeModel(dataFile.MessageModel);
            }

            foreach (DataModel dataModel in dataFile.DataModels)
            {
                modelCache.ChangeModel(dataModel);
            }
        }

        /// <summary>
        /// Compilates a dataFile containing all the data necessary to represent the current loaded data.
        /// </summary>
        /// <param name="modelIdentifier">The identifier of the model whose data is desired</param>
        /// <returns>The datafile containing all necessary models and data</returns>
        public DataFile CompilateDataFile(ModelIdentifier modelIdentifier)
        {
            DataFile dataFile = new DataFile(modelIdentifier);
            return CompilateDataFile(dataFile);
        }

        /// <summary>
        /// Saves the currently displayed data to an file.
        /// </summary>
        ///<param name="modelIdentifier">The identifier of the model whose data to save</param>
        ///<param name="fileName">The name of the file to save the data to</param>
        public void SaveFileData(ModelIdentifier modelIdentifier, string fileName)
        {
            if (ModelIdentifier.EPROM.Equals(modelIdentifier))
            {
                // The EPROM path requires a cached boiler identifier and writes only the default
                // device's model, using the EEPROM file writer.
                DeviceIdentifier deviceIdentifier = modelCache.BoilerIdentifier.GetDefaultDevice(modelIdentifier);
                DataModel dataModel = modelCache.GetDataModel(modelIdentifier, deviceIdentifier);
                fileManager.WriteEepromFile(dataModel, fileName);
            }
            else
            {
                DataFile dataFile = CompilateDataFile(modelIdentifier);
                // Data files that fail validation are skipped silently, and nothing is written.
                if (dataFile.IsValid())
                {
                    this.fileManager.WriteDataFile(dataFile, fileName);
                }
            }
        }

        /// <summary>
        /// Compilates the printable data for the given identifier.
        /// </summary>
        /// <param name="modelIdentifier">The identifier of the model whose data is desired</param>
        /// <returns>The printable data.</returns>
        public DataPrint CompilatePrintData(ModelIdentifier modelIdentifier)
        {
            DataPrint dataPrint = new DataPrint();
            dataPrint.ApplicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            dataPrint.BoilerIdentifier = modelCache.BoilerIdentifier;
            dataPrint.DataCollectionModel = modelCache.GetDataCollectionModel(modelIdentifier, this.applicationModel.CurrentDevice);
            dataPrint.IdentificationCollectionModel = modelCache.GetDataCollectionModel(ModelIdentifier.IDENTIFICATION, this.applicationModel.CurrentDevice);
            if (ModelIdentifier.PARAMETER.Equals(modelIdentifier))
            {
                dataPrint.MessageModel = (MessageModel)modelCache.GetModel(ModelIdentifier.MESSAGE);
            }
            return dataPrint;
        }

        /// <summary>
        /// Starts the sampling mode
        /// </summary>
        /// <param name="fileInfo">Info to create the log file</param>
        /// <returns>True</returns>
        public bool StartSampling(FileInfo fileInfo)
        {
            // When no log file name is given, listeners are notified with the file info and
            // sampling starts without a log file.
            if (fileInfo != null && fileInfo.FileName != null)
            {
                DataFile dataFile = CompilateDataFile(ModelIdentifier.SAMPLE);
                if (dataFile.IsValid())
                {
                    this.fileManager.StartLogDataFile(dataFile, fileInfo);
                }
            }
            else
            {
                this.propertyService.NotifyPropertyListeners(Property.FILE_INFO, fileInfo);
            }
            // Sampling runs through the repeat timer: this class listens to REPEAT_TIMER_EVENT
            // until StopSampling unregisters it.
            sampling = true;
            continuSampling = true;
            propertyService.RegisterPropertyListener(this, Property.REPEAT_TIMER_EVENT);
            return true;
        }

        /// <summary>
        /// Stops the sampling mode
        /// </summary>
        public void StopSampling()
        {
            sampling = false;
            propertyService.UnregisterPropertyListener(this, Property.REPEAT_TIMER_EVENT);
            fileManager.StopLogDataFile(ModelIdentifier.SAMPLE);
        }

        /// <summary>
        /// Updates the data of the identification.
        /// </summary>
        public void UpdateIdentification()
        {
            BoilerIdentifier boilerIdentifier = this.GetBoilerIdentifier(UserAction.SILENT) as BoilerIdentifier;
            BoilerIdentifier currentBoilerIdentifier = this.modelCache.BoilerIdentifier as BoilerIdentifier;
            // The identification is only refreshed when the boiler answers with the same type that
            // is cached. The cache model and the cached identifier are both updated.
            if (boilerIdentifier != null && boilerIdentifier.EqualsType(currentBoilerIdentifier))
            {
                this.modelCache.ChangeModel(boilerIdentifier.IdentificationDataModel);
                currentBoilerIdentifier.UpdateData(boilerIdentifier.IdentificationDataModel);
            }
        }

        /// <summary>
        /// Changes the boiler identifier
        /// </summary>
        /// <param name="boilerIdentifier">The new identifier</param>
        public bool ChangeBoilerIdentifier(IBoilerIdentifier boilerIdentifier)
        {
            bool identifierChanged = false;
            if (boilerIdentifier != null)
            {
                // Configurations are loaded before the cache switches boilers, so listeners
                // notified afterwards see the matching configuration.
                configurationCache.LoadConfigurations(boilerIdentifier);
                modelCache.ChangeBoilerIdentifier(boilerIdentifier);
                propertyService.NotifyPropertyListeners(Property.DISCOVER_BOILER, boilerIdentifier);
                UserConfigurationModel model = this.configurationCache.GetUserConfigurationModel(ModelIdentifier.SAMPLEVIEW);
                if (model != null)
                {
                    this.modelCache.ChangeModel(model);
                }
                identifierChanged = true;
            }
            else
            {
                // Listeners are notified with null when discovery found no boiler.
                this.propertyService.NotifyPropertyListeners(Property.DISCOVER_BOILER, null);
            }
            return identifierChanged;
        }

        /// <summary>
        /// Selects the boiler given the specified identifier.
        /// </summary>
        /// <param name="boilerIdentifier">Identifies the type of boilder controller to select</param>
        public void SelectBoilerController(IBoilerIdentifier boilerIdentifier)
        {
            BoilerRequest request = boilerRequestFactory.CreateRequestConnectToBoiler(boilerIdentifier, applicationModel.BoilerConnectionString);
            RegisterAndAwaitRequest(request);
            // After connecting, the current user level is authenticated on the newly selected
            // controller.
            RequestAuthenticateUserLevelOnBoiler();
        }

        /// <summary>
        /// Reacts to the different property events.
        /// When a request has timed out, when a connection was made or
        /// when a new attempted sample took place.
        /// </summary>
        /// <param name="property">The property event that occured</param>
        /// <param name="propertyArguments">Arguments to form the response to the event</param>
        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            switch (property)
            {
                case Property.REQUEST_TIMER_EVENT:
                    // Each request timer tick handles at most one closed request, so responses are
                    // processed one per tick in the order the service hands them out.
                    OnBoilerRequestResponse(communicationService.GetNextRequest(RequestState.Closed));
                    break;
                case Property.REPEAT_TIMER_EVENT:
                    // Sampling is paused while a rediscovered boiler is being handled, so timer
                    // ticks that arrive during that time request nothing.
                    if (continuSampling)
                    {
                        // After a sample fails, the next sample asks for the boiler identifier to
                        // be checked again. Once a sample returns data the check is dropped.
                        GetBoilerDataAsync(ModelIdentifier.SAMPLE, !previousSampleRequestSuccesful,
                            UserAction.GET_DATA_AUTOMATIC);
                    }
                    break;
                case Property.CONNECTION_STATE:
                    OnConnection(propertyArguments as Connection);
                    break;
            }
        }

        /// <summary>
        /// Exports the models to the given file
        /// </summary>
        /// <param name="dataCollectionModel">The model to export</param>
        /// <param name="languageDictionary">The language dicitonary to use</param>
        /// <param name="fileName">The file to write to</param>
        /// <exception cref="Galdetor.IO.FileManagerException">Writing file failed</exception>
        public void ExportDataFile(IDataCollectionModel dataCollectionModel, LanguageDictionary languageDictionary, string fileName)
        {
            DataFile dataFile = this.CompilateDataFile(dataCollectionModel.ModelIdentifier);
            // Single-model collections are exported as a one-element array; sample collections
            // export all of their models. Any other implementation is rejected.
            if (dataCollectionModel is DataCollectionModel)
            {
                dataFile.DataModels = new DataModel[] { ((DataCollectionModel)dataCollectionModel).DataModel };
            }
            else if (dataCollectionModel is SampleCollectionModel)
            {
                dataFile.DataModels = ((SampleCollectionModel)dataCollectionModel).DataModels;
            }
            else
            {
                throw new ArgumentException("Unknown type of IDataCollectionModel.", "dataCollectionModel");
            }
            this.fileManager.WriteExcelSpreadsheet(dataFile, dataCollectionModel, languageDictionary, fileName);
        }

        /// <summary>
        /// Moves the source files to the destination path.
        /// </summary>
        /// <param name="sourceFiles">The files to move</param>
        /// <param name="destinationPath">The path to move the files to</param>
        public bool MoveFiles(List<string> sourceFiles, string destinationPath)
        {
            return this.fileManager.MoveFiles(sourceFiles, destinationPath);
        }

        private bool GetBoilerDataSynchrone(ModelIdentifier modelIdentifier, IBoilerIdentifier boilerIdentifier,
            DeviceIdentifier deviceIdentifier, UserAction userAction)
        {
            bool success;
            BoilerRequest request = boilerRequestFactory.CreateRequestModel(boilerIdentifier, deviceIdentifier, modelIdentifier, true, userAction);
            RegisterAndAwaitRequest(request);
            // An exception response counts as a failure, and the cache is left untouched. Any
            // other unrecognised response clears the models for the identifier.
            if (request.Response is Exception)
            {
                success = false;
            }
            else
            {
                success = true;
                if (request.Response is DataModel)
                {
                    modelCache.ChangeModel(request.Response as DataModel);
                }
                else if (request.Response is List<DataModel>)
                {
                    foreach (DataModel dataModel in request.Response as List<DataModel>)
                    {
                        modelCache.ChangeModel(dataModel);
                    }
                }
                else
                {
                    modelCache.RemoveDataModels(modelIdentifier);
                }
            }
            return success;
        }

        private void RequestChangeBoilerConnection()
        {
            if (this.modelCache.BoilerIdentifier != null)
            {
                BoilerRequest request = boilerRequestFactory.CreateRequestSetBoilerConnectionString(this, UserAction.USER_WITH_CONFIRM, this.applicationModel.BoilerConnectionString);
                communicationService.RegisterRequest(request);
                // The status screen is only raised when a boiler is known and the change request
                // was queued.
                modelCache.ShowStatusScreen = true;
            }
        }

        private void RequestAuthenticateUserLevelOnBoiler()
        {
            if (this.modelCache.BoilerIdentifier != null)
            {
                BoilerRequest request = boilerRequestFactory.CreateRequestSetUserLevel(this, UserAction.USER_WITH_CONFIRM, applicationModel.UserLevel);
                communicationService.RegisterRequest(request);
            }
        }

        private void RegisterAndAwaitRequest(BoilerRequest request)
        {
            // A request equal to one still queued is refused, and would never be answered.
            if (!communicationService.RegisterRequest(request))
                return;
            // Blocks the caller until the communication service closes the request, pumping
            // Windows messages every 50 ms so the UI stays responsive. Because
            // Application.DoEvents runs other event handlers here, timer events and user input can
            // re-enter this class while a synchronous request is pending.
            while (RequestState.Closed != request.RequestState && IsRunning)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // When the control stops running, the wait is abandoned and the response is never
            // processed, so callers may read a Response that is still unset.
            if (IsRunning)
            {
                OnBoilerRequestResponse(request);
            }
        }

        private void OnBoilerRequestResponse(BoilerRequest request)
        {
            if (request == null)
                return;

            // Every processed response reports its connection result before the response is
            // dispatched by request type.
            this.propertyService.NotifyPropertyListeners(Property.CONNECTION_STATE, request.ConnectionResult);

            // Find out what type of request was issued and call appropriate function.
            if (request is ModelRequest)
            {
                this.OnRequestModelResponse(request as ModelRequest);
            }
            else if (request is PropertyRequest)
            {
                this.OnRequestPropertyResponse(request as PropertyRequest);
            }
            else
            {
                ApplicationExpert.Instance.Logger.Error(string.Format("Cannot handle request ({0}) response: {1}", request, request.Response));
            }
        }

        private void OnRequestPropertyResponse(PropertyRequest request)
        {
            try
            {
                request.PostInvoke();
            }
            catch (ConfigurationException e)
            {
                // BoilerError has no null check, so a handler must be attached before property
                // requests can fail.
                BoilerError(this, new BoilerEventArgs(null, request.UserAction, e));
            }
            catch (CommunicationException e)
            {
                // A communication failure marks the connection as failed on the current connection
                // string before the error is raised.
                this.Connection = new Connection(this.applicationModel.BoilerConnectionString, ConnectionState.FAILED);
                BoilerError(this, new BoilerEventArgs(null, request.UserAction, e));
            }
            catch (Exception e)
            {
                ApplicationExpert.Instance.Logger.Error(e.Message);
            }
        }

        private void OnRequestModelResponse(ModelRequest request)
        {
            ModelIdentifier modelIdentifier = request.ModelIdentifier;
            if (request.Response is Exception)
            {
                this.BoilerError(this, new BoilerEventArgs(modelIdentifier, request.UserAction, request.Response));
            }
            else if (request.Response is BoilerIdentifier)
            {
                // Sampling needs to be disabled while the request is being processed.
                if (ModelIdentifier.SAMPLE.Equals(request.ModelIdentifier))
                {
                    this.continuSampling = false;
                }
                // BoilerChanged has no null check, so at least one handler must be attached before
                // any response carrying a boiler identifier arrives.
                this.BoilerChanged(this, new BoilerEventArgs(modelIdentifier, request.UserAction, request.Response));
                // The user level is sent again after every rediscovery, and the request is only
                // registered when the cache already holds a boiler identifier.
                this.RequestAuthenticateUserLevelOnBoiler();
                if (ModelIdentifier.SAMPLE.Equals(request.ModelIdentifier))
                {                    
                    this.continuSampling = true;
                }
            }
            else if (request.Response is DataModel)
            {
                // A data model is only accepted when the boiler type it was requested for still
                // matches the cached boiler; responses from a boiler that was replaced are
                // dropped.
                this.OnDataModelReceived((DataModel) request.Response, request.BoilerIdentifier, request.UserAction);
                // Silent requests also raise BoilerFileDataReceived, marked as SYNCHRON_POPUP, so
                // that file saving can pick up the data.
                if (BoilerFileDataReceived != null && UserAction.SILENT == request.UserAction)
                {
                    BoilerFileDataReceived(this, new BoilerEventArgs(request.ModelIdentifier, UserAction.SYNCHRON_POPUP, (DataModel)request.Response));
                }                
            }
            else if (request.Response is List<DataModel>)
            {
                foreach (DataModel dataModel in (List<DataModel>) request.Response)
                {
                    this.OnDataModelReceived(dataModel, request.BoilerIdentifier, request.UserAction);
                }
                if (BoilerFileDataReceived != null && UserAction.SILENT == request.UserAction)
                {
                    BoilerFileDataReceived(this, new BoilerEventArgs(request.ModelIdentifier, UserAction.SYNCHRON_POPUP, (List<DataModel>)request.Response));
                }
            }
            else if (request.Response == null && !ModelIdentifier.SAMPLE.Equals(modelIdentifier))
            {
                // An empty EPROM response keeps the cached EPROM model. Other models are removed
                // before listeners are told there is no data.
                if (!ModelIdentifier.EPROM.Equals(modelIdentifier))
                {
                    modelCache.RemoveDataModel(modelIdentifier, request.DeviceIdentifier);
                }
                this.BoilerDataReceived(this, new BoilerEventArgs(modelIdentifier, request.UserAction, null));
                if (BoilerFileDataReceived != null && UserAction.SILENT == request.UserAction)
                {
                    BoilerFileDataReceived(this, new BoilerEventArgs(request.ModelIdentifier, UserAction.SYNCHRON_POPUP, null));
                }         
            }
        }

            /// <summary>
        /// Adds the model from the request to the cache if the BoilerIdenifier has not changed. 
        /// </summary>
        /// <param name="dataModel">The result of the request</param>
        /// <param name="boilerIdentifier">The BoilerIdentifier with which the request was issued</param>
        /// <param name="userAction">The user action for the request</param>
        private void OnDataModelReceived(DataModel dataModel, IBoilerIdentifier boilerIdentifier, UserAction userAction)
        {
            // EqualsType compares boiler types only, so a response from a different controller of
            // the same type is still accepted and becomes the cached identifier.
            if (boilerIdentifier.EqualsType(modelCache.BoilerIdentifier))
            {
                if (boilerIdentifier.EqualsType(modelCache.BoilerIdentifier))
                {
                    this.modelCache.ChangeBoilerIdentifier(boilerIdentifier);
                }

                dataModel = this.TransformBoilerData(dataModel, boilerIdentifier);
                if (dataModel != null)
                {
                    this.modelCache.ChangeModel(dataModel);
                    if (ModelIdentifier.SAMPLE.Equals(dataModel.ModelIdentifier))
                    {
                        // A sample whose first row is null counts as failed. That makes the next
                        // timer sample re-check the boiler identifier.
                        if (dataModel.GetData(0) != null)
                        {
                            this.previousSampleRequestSuccesful = true;
                        }
                        else
                        {
                            this.previousSampleRequestSuccesful = false;
                        }
                    }
                    else
                    {
                        // Only non-sample models raise BoilerDataReceived; samples reach listeners
                        // through the model cache alone.
                        this.BoilerDataReceived(this, new BoilerEventArgs(dataModel.ModelIdentifier, userAction, dataModel));
                    }
                }
            }
        }

        private DataModel TransformBoilerData(DataModel dataModel, IBoilerIdentifier boilerIdentifier)
        {
            DataModel transformedModel = dataModel;
            // Over a direct connection the DF_DU model is reduced to just the DF and DU columns,
            // in that order, for the default device. Through a gateway it is passed through
            // unchanged.
            if (dataModel != null && ModelIdentifier.DF_DU == dataModel.ModelIdentifier && !CommunicationUtils.IsPortGateway(this.applicationModel.PortName))
            {
                ConfigurationModel configurationModel = this.modelCache.GetConfigurationModel(ModelIdentifier.IDENTIFICATION, dataModel.DeviceIdentifier);
                string[] configurationIdentifiers = new string[]{ "DF", "DU"};
                transformedModel = new DataModel(dataModel.ModelIdentifier, dataModel.DeviceIdentifier);
                DeviceIdentifier defaultDevice = boilerIdentifier.GetDefaultDevice(dataModel.ModelIdentifier);

                try
                {
                    // The container has one byte per identifier, so with "DF" and "DU" it holds
                    // two bytes, for example { dfValue, duValue }.
                    byte[] dataContainer = new byte[configurationIdentifiers.Length];
                    for (int index = 0; index < configurationIdentifiers.Length; index++)
                    {
                        int columnIndex = configurationModel.GetColumnIndex(configurationIdentifiers[index]);
                        byte value = dataModel.GetDataValue(defaultDevice.Address, columnIndex);
                        dataContainer[index] = value;
                    }
                    transformedModel.AddData(defaultDevice.Address, dataContainer);
                }
                catch (ConfigurationException e)
                {
                    // If a column cannot be resolved, the error is reported as USER_WITH_CONFIRM
                    // and null is returned, so the caller does not cache the model.
                    this.BoilerError(this, new BoilerEventArgs(dataModel.ModelIdentifier, UserAction.USER_WITH_CONFIRM, e));
                    transformedModel = null;
                }
            }            
            
            return transformedModel;
        }

        /// <summary>
        /// Fills the created dataFile with all data necessary to represent the current data.
        /// </summary>
        /// <param name="dataFile">The dataFile to be filled with data</param>
        /// <returns>The filled datafile</returns>
        private DataFile CompilateDataFile(DataFile dataFile)
        {
            dataFile.ApplicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            // The ApplicationModel must be assigned first because its version is copied into the
            // raw configurations. The cache must also hold a boiler identifier, because it is
            // dereferenced below.
            dataFile.RawConfigurations.ApplicationVersion = dataFile.ApplicationModel.ApplicationVersion;
            dataFile.BoilerIdentifier = modelCache.BoilerIdentifier;
            dataFile.DataModels = this.modelCache.GetDataModels(dataFile.FileType.ModelIdentifier);

            // Raw configuration XML is only embedded in the file for protocol number 6 boilers,
            // with one entry per connected device.
            if (((BoilerTypeBase)modelCache.BoilerIdentifier.BoilerType).ProtocolNumber == 6)
            {
                foreach (DeviceIdentifier device in modelCache.BoilerIdentifier.ConnectedDevices)
                {
                    string configurationName;
                    // The default device prefers the boiler's own configuration file name and
                    // falls back to the device prefix. Every other device always uses its prefix.
                    if (device.Equals(modelCache.BoilerIdentifier.GetDefaultDevice(dataFile.FileType.ModelIdentifier)))
                    {
                        configurationName = modelCache.BoilerIdentifier.GetBoilerConfigurationFileName();
                        if (string.IsNullOrEmpty(configurationName))
                        {
                            configurationName = modelCache.BoilerIdentifier.CreateConfigurationNamePrefix(device);                            
                        }
                    }
                    else
                    {
                        configurationName = modelCache.BoilerIdentifier.CreateConfigurationNamePrefix(device);
                    }

                    if (configurationName != string.Empty)
                    {
                        configurationName = string.Format("{0}.xml", configurationName);
                    }
                    else
                    {
                        ApplicationExpert.Instance.Logger.Warning(string.Format("Failed determining configuration file for device {0}", device.ToString()));
                    }
                    string configuration = fileManager.LoadRawBoilerConfigurationFile(configurationName);
                    // A configuration that fails to load is still added, as an empty string. A
                    // loaded configuration is only added when its encoding is detected as UTF-8.
                    if (string.Empty == configuration)
                    {
                        ApplicationExpert.Instance.Logger.Warning(string.Format("Failed loading {0}", configurationName));                        
                        dataFile.RawConfigurations.AddConfiguration(device.ToString(), configuration);
                    }
                    else if (System.Text.Encoding.UTF8 == Utils.GetEncodingFromString(configuration))
                    {
                        dataFile.RawConfigurations.AddConfiguration(device.ToString(), configuration);
                    }
                }
            }
            if (ModelIdentifier.PARAMETER.Equals(dataFile.FileType.ModelIdentifier))
            {
                dataFile.MessageModel = (MessageModel)modelCache.GetModel(ModelIdentifier.MESSAGE);
            }
            dataFile.IdentificationModels = this.modelCache.GetDataModels(ModelIdentifier.IDENTIFICATION);

            return dataFile;
        }

        /// <summary>
        /// Sets the connection when a new connection is made.
        /// </summary>
        /// <param name="newConnection">A connection</param>
        private void OnConnection(Connection newConnection)
        {
            // Connection events for other ports are ignored, so Connection always refers to the
            // current boiler connection string.
            if (newConnection != null && newConnection.PortName == this.applicationModel.BoilerConnectionString)
            {
                this.Connection = newConnection;
            }
        }
        /// <summary>
        /// Requests the boiler controller to switch user level when state has changed.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void applicationModel_UserLevelChanged(object sender, PropertyChangedEventArgs<UserLevel> e)
        {
            // The user level is only re-authenticated on an actual change.
            if (e.OldValue != e.NewValue)
            {
                RequestAuthenticateUserLevelOnBoiler();
            }
        }
        /// <summary>
        /// Requests the boiler controller to change the connection string when state has changed.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void applicationModel_BoilerConnectionStringChanged(object sender, PropertyChangedEventArgs<string> e)
        {
            if (e.OldValue != e.NewValue)
            {
                RequestChangeBoilerConnection();
            }
        }

        private void applicationModel_CurrentDeviceChanged(object sender, PropertyChangedEventArgs<DeviceIdentifier> e)
        {
            // Listeners are only notified when the device actually changes. This handler is never
            // subscribed in the constructor.
            if (e.OldValue != e.NewValue)
            {
                propertyService.NotifyPropertyListeners(Property.CURRENT_DEVICE_CHANGED, e.NewValue);
            }
        }

    }
}
