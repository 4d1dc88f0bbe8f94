/*
 * Keeps at most one open window per view identifier, builds each one on demand and fills the
 * model-backed windows with controls taken from the model cache. Plain windows such as about,
 * login or progress come from GetView. Data windows come from GetDataView, which creates them
 * through CreateDataView, hooks their Disposed event and then hands them tab pages, row controls
 * or raw data built from the data collection model for the requested model identifier.
 * DataViewDisposed removes a closed data window from the dictionary and frees its data models.
 * Because the class listens to the APPLICATION model, every open data window is rebuilt when that
 * model changes. ShowMessage turns a message type into a localized message box and will not stack
 * a second box with the same text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Galdetor.Language;
using Galdetor.Data;
using Galdetor.Model;
using Galdetor.Gui;
using Galdetor.Service;
using Galdetor.Gui.Component;
using NLog;

namespace Galdetor.Gui
{
    public class ViewManager : IModelListener
    {
            /// <summary>
            /// Cache of created windows by identifier. Entries leave it when GetView finds the
            /// window hidden, when DataViewDisposed sees the window disposed, or when
            /// CloseDataViews clears everything.
            /// </summary>
            private Dictionary<ViewIdentifier, Form> views = new Dictionary<ViewIdentifier, Form>();
            private Data.BoilerIdentifierBuilder boilerIdentifierBuilder;
            private GuiControl guiControl;
            private IModelCache modelCache;
            /// <summary>
            /// Texts of the message boxes ShowMessage currently has open. A nested call with the
            /// same text while the modal box is up shows nothing and returns None.
            /// </summary>
            private List<String> showingMessages = new List<String>();
            private LanguageDictionary languageDictionary;
            private PropertyService propertyService;
            /// <summary>
            /// True only while MessageBox.Show is blocking inside ShowMessage.
            /// </summary>
            private bool awaitingDialogResult = false;

            public ViewManager(GuiControl guiControl, 
                Data.BoilerIdentifierBuilder boilerIdentifierBuilder, 
                IModelCache modelCache, 
                LanguageDictionary languageDictionary, 
                PropertyService propertyService)
        {
            this.guiControl = guiControl;
            this.modelCache = modelCache;
            this.languageDictionary = languageDictionary;
            this.propertyService = propertyService;
            this.boilerIdentifierBuilder = boilerIdentifierBuilder;
            // Registering here means OnModelChangeEvent is called for APPLICATION changes from
            // construction on, even before any window exists.
            modelCache.RegisterModelListener(this, ModelIdentifier.APPLICATION);
            
        }

        public bool AwaitingDialogResult
        {
            get { return awaitingDialogResult; }
        }

        public bool HasViews
        {
            get { return views.Count > 0; }
        }

        /// <summary>
        /// Builds one RowTabPage for each of the five user levels and fills them with controls.
        /// Each item goes to the page whose level equals its GroupNumber. Items whose group is not
        /// one of the five levels are dropped. The memo tab is always appended last, so a null
        /// model still yields a list holding only the message tab.
        /// </summary>
        private List<TabPage> CreateParameterPages(IDataCollectionModel dataCollectionModel, MessageModel messageModel)
        {
            Dictionary<UserLevel, RowTabPage> pages = new Dictionary<UserLevel, RowTabPage>();
            List<TabPage> list = new List<TabPage>();
            if (dataCollectionModel != null)
            {
                // The ApplicationModel cast is dereferenced directly, so the APPLICATION model
                // must exist and be an ApplicationModel. The level becomes an unsigned number to
                // compare it with each item's write level.
                uint appUserLevel = (uint)((modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel).UserLevel);

                RowTabPage brukerPage = new RowTabPage(UserLevel.GUEST.ToString(), languageDictionary.GetText(UserLevel.GUEST));
                RowTabPage servicePage = new RowTabPage(UserLevel.SERVICE.ToString(), languageDictionary.GetText(UserLevel.SERVICE));
                RowTabPage fabrikkPage= new RowTabPage(UserLevel.FACTORY.ToString(), languageDictionary.GetText(UserLevel.FACTORY));
                RowTabPage betjPage = new RowTabPage(UserLevel.EXPERT.ToString(), languageDictionary.GetText(UserLevel.EXPERT));
                RowTabPage utvPage= new RowTabPage(UserLevel.SUPERVISOR.ToString(), languageDictionary.GetText(UserLevel.SUPERVISOR));

                pages.Add(UserLevel.GUEST, brukerPage);
                pages.Add(UserLevel.SERVICE, servicePage);
                pages.Add(UserLevel.FACTORY, fabrikkPage);
                pages.Add(UserLevel.EXPERT, betjPage);
                pages.Add(UserLevel.SUPERVISOR, utvPage);
                

                for (int i = 0; i < dataCollectionModel.ItemCount; i++)
                {
                    DataComponentControl control;
                    DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(i);

                    // The group number is read as a user level, so the parameter group numbers
                    // must match the UserLevel values for an item to land on a page.
                    UserLevel tabPageUserLevel = (UserLevel)item.GroupNumber;
                    if (pages.ContainsKey(tabPageUserLevel))
                    {
                        if (item.ConfigurationItem.DataAccesslevels != null)
                        {
                            // The only branch that builds the control with its last flag false is
                            // when the user's level is below the item's write level. For example,
                            // a level of 2 against a write level of 3 gives false, while 3 against
                            // 3 gives true. Items without access levels always get true.
                            if (appUserLevel < item.ConfigurationItem.DataAccesslevels.Writelevel)
                                control = new DataComponentControl(modelCache, item, (int)item.RowId, true, false, languageDictionary);
                            else
                                control = new DataComponentControl(modelCache, item, (int)item.RowId, true, true, languageDictionary);
                        }
                        else
                            control = new DataComponentControl(modelCache, item, (int)item.RowId, true, true, languageDictionary);

                        pages[tabPageUserLevel].AddControl(control);
                    }
                }
            }
            foreach (RowTabPage control in pages.Values)
                list.Add(control);
            // The memo tab shares the tab list with the parameter pages, so callers receive six
            // pages when the model is present.
            list.Add(CreateMessageTabPage(messageModel));
            return list;
        }

        /// <summary>
        /// Returns the cached window for a non-model identifier, or creates, owns and caches a new
        /// one. Model view identifiers are rejected and must go through GetDataView. Unknown data
        /// types return null and nothing is cached.
        /// </summary>
        public Form GetView(ViewIdentifier viewIdentifier)
        {
            Form view = null;
            if (viewIdentifier is ModelViewIdentifier)
                throw new ArgumentException("Invalid view Identifier: " + viewIdentifier.ToString());
            if (views.ContainsKey(viewIdentifier))
            {
                view = views[viewIdentifier];

                // A hidden cached window is dropped from the dictionary without being closed, and
                // a fresh one is built. A newly created Form is not visible until shown, so the
                // caller must show the window before calling again, or the next call replaces it.
                if (!view.Visible)
                {
                    views.Remove(viewIdentifier);
                    // The recursion ends after one level because the key has just been removed, so
                    // the call takes the creation branch.
                    view = GetView(viewIdentifier);
                }
            }
            else
            {
                switch (viewIdentifier.DataType)
                {
                    case DataType.ABOUT:
                        view = new AboutView(languageDictionary, modelCache);
                        break;
                    case DataType.COM:
                        view = new CommunicationView(languageDictionary, modelCache);
                        break;
                    case DataType.GRAPH_AND_DIR:
                        view = new GraphicsAndDirsView(languageDictionary, modelCache);
                        break;
                    case DataType.LOGIN:
                        view = new LoginView(languageDictionary, modelCache);
                        break;
                    case DataType.SAMPLE:
                        view = new SampleCalculationView(languageDictionary, propertyService);
                        break;
					case DataType.READ_ALL_PROGRESS:
						// The progress window is given the current top-level form directly at
						// creation time.
						view = new ReadAllProgressView(languageDictionary, GuiControl.TopLevelForm);
						break;
                    case DataType.RESET_DEVICE:
                        view = new ResetDeviceView(languageDictionary, guiControl, modelCache);
                        break;
                    default:
                        {
                            view = null;
                            break;
                        }
                }
                if (view != null)
                {
                    // hovedvindu som eier view, null hvis ikke satt.
                    if (GuiControl.TopLevelForm != null)
                        GuiControl.TopLevelForm.AddOwnedForm(view);
                    // Cached only after ownership is set, so every stored window created here is
                    // owned by the top-level form whenever one exists.
                    views.Add(viewIdentifier, view);
                }
            }
            return view;
        }


    
        /// <summary>
        /// Builds one action row per collection item, each bound to the item's own RowId. A null
        /// model gives an empty list.
        /// </summary>
        private List<ActionRowControl> CreateCounterControls(IDataCollectionModel dataCollectionModel)
        {
            List<ActionRowControl> list = new List<ActionRowControl>();
            if (dataCollectionModel != null)
            {
                for (int i = 0; i < dataCollectionModel.ItemCount; i++)
                {
                    DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(i);
                    list.Add(new ActionRowControl(guiControl, languageDictionary, item, (int)item.RowId));     
                }
            }
            return list;
        }
  
        /// <summary>
        /// Fills a DF/DU or boiler configuration number window with a localized header and one
        /// editable control per collection item. Any other model identifier throws
        /// ArgumentException. The header and controls are applied to whichever of the two window
        /// types the given form actually is.
        /// </summary>
        private void SetBoilerConfigurationNumbersControls(Form view, IModelCache modelCache, ModelIdentifier modelIdentifier)
        {
            if(ModelIdentifier.BOILER_CONFIG_NR != modelIdentifier && ModelIdentifier.DF_DU != modelIdentifier)
                throw new ArgumentException(string.Format("{0} is not accepted. Only BOILER_CONFIG_NR or DF_DU are accepted.", modelIdentifier.Name), "modelIdentifier");

            string headerPrefix = string.Empty;
            if (ModelIdentifier.BOILER_CONFIG_NR == modelIdentifier)
                headerPrefix = languageDictionary.GetText(DICTIONARY_TAG.TEXT_DLG_SET_BOILER_CONF_NR_1);
            else if (ModelIdentifier.DF_DU == modelIdentifier)
                headerPrefix = languageDictionary.GetText(DICTIONARY_TAG.TEXT_SET_DFDU_HEADER);

            // Both the configuration model and the data model are looked up for the boiler's
            // default device for this model.
            DeviceIdentifier device = modelCache.BoilerIdentifier.GetDefaultDevice(modelIdentifier);
            ConfigurationModel configModel = modelCache.GetConfigurationModel(modelIdentifier, device);
            DataModel dataModel = modelCache.GetDataModel(modelIdentifier, device);

            // The data model is only dereferenced when a configuration model exists, so in that
            // case a data model for the default device is required. The substitution below happens
            // only when address 0 holds no data and the boiler's protocol number is 6.
            if (configModel != null && dataModel.GetData(0) == null && ((BoilerTypeBase)modelCache.BoilerIdentifier.BoilerType).ProtocolNumber == 6)
            {
                headerPrefix = headerPrefix + "\n" + languageDictionary.GetText(DICTIONARY_TAG.TEXT_BOILER_CONFIG_NR_NODATA);
                 
                // Hvis boilerconfignr ikke finnes, skriv fra flash kommandoen vil svare med "ikke protcoll", som tilsier at de ikke er blitt skrevet, fysisk minnelokasjon har nok ikke blitt sltt
                // Da blir de bare stende som de er i minnet.
                dataModel = new DataModel(modelIdentifier, device);
                // The replacement model holds a single two-byte entry at address 0, so the
                // controls built below have data to bind to. The header also carries the no-data
                // note.
                dataModel.AddData(0x0000, new byte[]{0x00,0x00});
                ((ModelCache)modelCache).ChangeModel(dataModel);
            }
            // The collection model is requested with a null device, unlike the lookups above that
            // name the default device.
            IDataCollectionModel dataCollectionModel = modelCache.GetDataCollectionModel(modelIdentifier, null);

            List<DataComponentControl> controls = new List<DataComponentControl>();

            if (dataCollectionModel != null)
            {
                // The item count is read once into i, and j walks from 0 up to that count.
                for (int i=dataCollectionModel.ItemCount, j=0; j<i; j++)
                {
                    DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(j);
                    // Every control is bound to row 0, and its last flag is always true here.
                    controls.Add(new DataComponentControl(modelCache, item, 0, false, true, languageDictionary));
                }
            }
            DfDuView dfDuView = view as DfDuView;
            BoilerConfigNrView boilerConfigNrView = view as BoilerConfigNrView;
            if (dfDuView != null)
            {
                dfDuView.Header = headerPrefix;
                dfDuView.SetRowControls(controls);
            }
            if (boilerConfigNrView != null)
            {
                boilerConfigNrView.Header = headerPrefix;
                boilerConfigNrView.SetRowControls(controls);
            }
        }
 
        /// <summary>
        /// Builds one control per service code item, all bound to row 0, with both flags false. A
        /// null model gives an empty list.
        /// </summary>
        private List<DataComponentControl> CreateServiceCodeControls(IDataCollectionModel dataCollectionModel)
        {
            List<DataComponentControl> list = new List<DataComponentControl>();

            if (dataCollectionModel != null)
            {
                for (int i = dataCollectionModel.ItemCount, j = 0; j < i; j++)
                {
                    DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(j);
                    list.Add(new DataComponentControl(modelCache, item, 0, false, false, languageDictionary));
                }
            }
            return list;
        }
        public System.Windows.Forms.DialogResult ShowMessage(UserMessage userMessage)
        {
            // Shows the message with no extra text and no model context.
            return ShowMessage(userMessage, null, null);
        }

        public System.Windows.Forms.DialogResult ShowMessage(UserMessage userMessage, String extendMessage)
        {
            // Shows the message with extra text appended but no model context.
            return ShowMessage(userMessage, extendMessage, null);
        }

        /// <summary>
        /// Method displaying a message box for the given message type.
        /// </summary>
        /// <param name="userMessage">Type of message to show.</param>
        /// <param name="extendMessage">Extend message</param>
        /// <param name="modelIdentifier">Modelidentifier</param>
        /// <returns>The result of the message box, None if no message was shown.</returns>
        public System.Windows.Forms.DialogResult ShowMessage(UserMessage userMessage, String extendMessage, ModelIdentifier modelIdentifier)
        {
            DialogResult dlgResult = System.Windows.Forms.DialogResult.None;

            Form view = GuiControl.TopLevelForm;
            String tmpMessage, caption = System.Windows.Forms.Application.ProductName;
            MessageBoxIcon msgboxIcon = MessageBoxIcon.Warning;

            if (null != modelIdentifier)
            {
                try
                {
                    ViewIdentifier viewIdentifier = ViewIdentifier.GetViewIdentifier(modelIdentifier.DataType);
                    if (views.ContainsKey(viewIdentifier) && null != views[viewIdentifier])
                    {
                        Form viewObject = views[viewIdentifier];
                    }
                }
                catch {}
            }

            // Message types without their own text leave tmpMessage null. For FAILURE or
            // CONFIGURATION_FAILURE, no box appears unless extendMessage is given.
            // CONFIGURATION_FAILURE only extends the caption, which starts as the product name.
            tmpMessage = null;
            switch (userMessage)
            {
                case UserMessage.COMMUNICATION_FAILED:
                    tmpMessage = languageDictionary.GetText(DICTIONARY_TAG.TEXT_COMMUNICATION_ERROR);
                    // For a communication failure, the caption and the text are the same localized
                    // string.
                    caption = languageDictionary.GetText(DICTIONARY_TAG.TEXT_COMMUNICATION_ERROR);
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.BOILER_RESPONSE_NAK:
                    tmpMessage = languageDictionary.GetText(DICTIONARY_TAG.TEXT_COMMAND_NOT_ACKNOWLEDGED);
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.FAILURE:
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.CONFIGURATION_FAILURE:
                    caption += ": " + languageDictionary.GetText(DICTIONARY_TAG.TEXT_CONFIG_FAILURE);
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.NO_BOILER_FOUND:
                    tmpMessage = languageDictionary.GetText(DICTIONARY_TAG.TEXT_NO_BOILER_CONNECTED);
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.BOILER_FOUND:
                    tmpMessage = languageDictionary.GetText(DICTIONARY_TAG.TEXT_FOUND);
                    msgboxIcon = MessageBoxIcon.Information;
                    break;
                case UserMessage.PORT_BUSY:
                    // The extra text is used here as the message body, such as a port name, and
                    // the in-use note becomes the suffix. "COM3" therefore shows as "COM3 : "
                    // followed by the localized in-use text.
                    tmpMessage = extendMessage;
                    extendMessage = ": " + languageDictionary.GetText(DICTIONARY_TAG.TEXT_IN_USE);
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.PARAMETER_NO_DATA:
                    // An empty string is not null, so a box is shown even without extra text. With
                    // extra text "x", the message becomes " x".
                    tmpMessage = string.Empty;
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.IDENTIFICATION_NO_DATA:
                    tmpMessage = string.Empty;
                    msgboxIcon = MessageBoxIcon.Information;
                    break;
                case UserMessage.INVALID_FILE:
                    tmpMessage = languageDictionary.GetText(DICTIONARY_TAG.TEXT_INVALID_FILE);
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.INFO_INVALID_BOILER_DATA:
                    tmpMessage = string.Empty;
                    msgboxIcon = MessageBoxIcon.Information;
                    break;
                case UserMessage.ERROR_SAVING:
                    tmpMessage = string.Empty;
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.SAVE_FAILED:
                    // The trailing newline puts any extra text on the next line, after the
                    // separating space.
                    tmpMessage = languageDictionary.GetText(DICTIONARY_TAG.TEXT_SAVE_FAILED) + "\n";
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
                case UserMessage.IMPORT_EXISTS:
                    // The extra text becomes the whole message. Clearing it to empty rather than
                    // null means the append below still adds a single trailing space, so "file"
                    // shows as "file ".
                    tmpMessage = extendMessage;
                    extendMessage = string.Empty;
                    msgboxIcon = MessageBoxIcon.Warning;
                    break;
            }

            if (null != extendMessage)
            {
                // C# concatenation treats a null tmpMessage as empty, so types without a text of
                // their own produce " " plus the extra text. For example, FAILURE with "timeout"
                // shows " timeout".
                tmpMessage += " " + extendMessage;
            }
            // The duplicate check compares the final text, so the same type with different extra
            // texts can still open two boxes.
            if (null != tmpMessage && !showingMessages.Contains(tmpMessage))
            {
                // The status screen is switched off before the box opens and is not switched back
                // on in this method.
                this.modelCache.ShowStatusScreen = false;
                showingMessages.Add(tmpMessage);

                // i den grad ekkelt, men diverserapporter som kommer seint setter en ny toppform
                view = GuiControl.TopLevelForm;
               // The flag and the text list are only cleared after the modal box returns. Code
               // running during the box's message loop therefore sees both as set.
               awaitingDialogResult = true;
                dlgResult = System.Windows.Forms.MessageBox.Show(view, tmpMessage, caption, MessageBoxButtons.OK, msgboxIcon);
                awaitingDialogResult = false;
                showingMessages.Remove(tmpMessage);
            }
            return dlgResult;
        }

        /// <summary>
        /// Closes every cached window that is not already disposing, then empties the dictionary.
        /// The keys are gathered first because closing a data window raises Disposed, and
        /// DataViewDisposed removes that entry from the dictionary. Windows already disposing are
        /// not closed here, but the final Clear still drops them.
        /// </summary>
        public void CloseDataViews()
        {
            List<ViewIdentifier> removeList = new List<ViewIdentifier>();
            foreach(var v in views)
            {
                if (!v.Value.Disposing)
                    removeList.Add(v.Key);
            }
            foreach (ViewIdentifier vi in removeList)
            {
                 views[vi].Close();
            }
            views.Clear();
        }

        /// <summary>
        /// Looks up the cached window for the view identifier derived from the model's data type.
        /// Returns null when no window is cached.
        /// </summary>
        private Form GetStoredView(ModelIdentifier modelIdentifier)
        {
            ViewIdentifier viewIdentifier = ViewIdentifier.GetViewIdentifier(modelIdentifier.DataType);
            if(views.ContainsKey(viewIdentifier))
                return views[viewIdentifier];
            return null;
        }



        /// <summary>
        /// Returns the data window for a model and fills it again with fresh controls on every
        /// call, so the same path serves both first opening and refresh. The window is created
        /// hidden on first use, and the caller decides when to show it.
        /// </summary>
        public Form GetDataView(ModelIdentifier modelIdentifier, DeviceIdentifier currentDevice)
        {
            Form view = GetStoredView(modelIdentifier);
            
            if(ReferenceEquals(null, view))
            {
                ViewIdentifier viewId = ViewIdentifier.GetViewIdentifier(modelIdentifier.DataType);
                // Covers a key that is present but holds a null value. In that case the lookup
                // above returned null, and Add below would otherwise throw on the duplicate key.
                views.Remove(viewId);
                view = CreateDataView(modelIdentifier);
                view.Visible = false;
                // This handler removes the entry and frees the data models once the window is
                // disposed, which makes the next call build a new window.
                view.Disposed += new EventHandler(DataViewDisposed);
                views.Add(viewId, view);
            }
            // The top-level form is dereferenced here without a null check, unlike in GetView, so
            // it must exist before any data window is requested.
            GuiControl.TopLevelForm.AddOwnedForm(view);
            if (view != null)
            {
                GenericTabbedView tabbedView = view as GenericTabbedView;
                DataView dataView = view as DataView;
                // This may be null, for example when the cache has no collection for the model and
                // device. The tabbed branch then passes a null tab list.
                IDataCollectionModel dataCollectionModel = modelCache.GetDataCollectionModel(modelIdentifier, currentDevice);

                // In special cases when viewing data for another device.
                IBoilerIdentifier boilerIdentifier = modelCache.BoilerIdentifier;
                DataModel dataModel = null; 
                
                // With no explicit device, the boiler's default device for this model is used.
                // Without a boiler identifier, the data model stays null and the EEPROM window
                // gets no data.
                if(null != boilerIdentifier && null == currentDevice)
                    dataModel = (DataModel)modelCache.GetDataModel(modelIdentifier, boilerIdentifier.GetDefaultDevice(modelIdentifier));
                else if (null != boilerIdentifier && null != currentDevice)
                    dataModel = (DataModel)modelCache.GetDataModel(modelIdentifier, currentDevice);

                if (tabbedView != null)
                {
                    List<TabPage> tabPages = null;
                    if (dataCollectionModel != null)
                    {
                        // Parameters and identification have their own page builders. Every other
                        // tabbed model gets one generic tab per row.
                        if (ModelIdentifier.PARAMETER.Equals(modelIdentifier))
                        {
                            tabPages = CreateParameterPages(dataCollectionModel, (MessageModel) modelCache.GetModel(ModelIdentifier.MESSAGE));
                        }
                        else if (ModelIdentifier.IDENTIFICATION.Equals(modelIdentifier))
                        {
                            tabPages = CreateIdentificationPages(dataCollectionModel);
                        }
                        else
                            tabPages = CreateTabPages(dataCollectionModel);
                    }
                    // Receives null when no collection model exists.
                    tabbedView.SetTabPages(tabPages);
                }
                else if (view is CountersView)
                {
                    ((CountersView)view).SetRowControls(this.CreateCounterControls(dataCollectionModel));
                }
                else if (view is EepromView)
                {
                    // The EEPROM window only receives data when a data model was found for the
                    // chosen device.
                    if (dataModel != null) 
                        ((EepromView)view).SetEepromData(boilerIdentifier, dataModel);
                }
                else if (view is DfDuView)
                {
                    // DF/DU and boiler configuration number windows ignore the collection fetched
                    // above. The helper fetches its own collection, with a null device.
                    this.SetBoilerConfigurationNumbersControls(view, modelCache, ModelIdentifier.DF_DU);
                
                }
                else if (view is BoilerConfigNrView)
                {
                    this.SetBoilerConfigurationNumbersControls(view, modelCache, ModelIdentifier.BOILER_CONFIG_NR);
                }
                else if (view is ServiceCodeView)
                {
                    ((ServiceCodeView)view).SetRowControls(this.CreateServiceCodeControls(dataCollectionModel));
                }
                else if (view is ResetDeviceView)
                {
                    ((ResetDeviceView)view).UpdateViewTitle(modelCache);
                }
                // Runs after the type-specific setup for any window that is also a DataView,
                // passing a null second argument.
                if ( dataView != null ) dataView.SetControls(modelCache, null);
            }
            return view;
        }

        /// <summary>
        /// Maps each supported model identifier to a newly constructed window. It never returns
        /// null. An unsupported identifier throws ArgumentException with the model's name, which
        /// the catch in OnModelChangeEvent absorbs during a refresh.
        /// </summary>
        private Form CreateDataView(ModelIdentifier modelIdentifier)
        {
            if(ModelIdentifier.PARAMETER.Equals(modelIdentifier))
            {
                return new ParametersView(guiControl, languageDictionary, modelCache, propertyService);
            }
            else if(ModelIdentifier.IDENTIFICATION.Equals(modelIdentifier))
            {
                return new IdentificationsView(guiControl, languageDictionary, modelCache, propertyService);
            }
            else if (ModelIdentifier.FAILURE.Equals(modelIdentifier))
            {
                return new FailuresView(guiControl, languageDictionary, propertyService, modelCache);
            }
            else if (ModelIdentifier.ERROR.Equals(modelIdentifier))
            {
                return new ErrorsView(guiControl, languageDictionary, propertyService, modelCache);                
            }
            else if (ModelIdentifier.COUNTER.Equals(modelIdentifier))
            {
                return new CountersView(guiControl, modelCache, languageDictionary, propertyService);
            }
            else if (ModelIdentifier.EPROM.Equals(modelIdentifier))
            {
                return new EepromView(guiControl, languageDictionary, propertyService, modelCache.BoilerIdentifier);
            }
            else if (ModelIdentifier.AUTO_DETECT.Equals(modelIdentifier))
            {
                return new AutoDetectView(guiControl, languageDictionary, modelCache);
            }
            else if (ModelIdentifier.DF_DU.Equals(modelIdentifier))
            {
                return new DfDuView(guiControl, languageDictionary);
            }
            else if(ModelIdentifier.BOILER_CONFIG_NR.Equals(modelIdentifier))
            {
                return new BoilerConfigNrView(guiControl, languageDictionary);
            }
            else if(ModelIdentifier.SERVICE_CODE.Equals(modelIdentifier))
            {
                return new ServiceCodeView(guiControl, languageDictionary, modelCache);
            }
            else if (ModelIdentifier.RESET_DEVICE.Equals(modelIdentifier))
            {
                return new ResetDeviceView(languageDictionary, guiControl, modelCache);
            }
            else
            {
                throw new ArgumentException("Invalid Modelidentifier:" + modelIdentifier.Name);
            }
        }   
     
        /// <summary>
        /// Builds one tab per data row, and each tab holds one control per item bound to that row.
        /// For example, 3 rows and 4 items give 3 tabs with 12 controls in total. With no rows, the
        /// list is empty.
        /// </summary>
        private List<TabPage> CreateTabPages(IDataCollectionModel dataCollectionModel)
        {
            List<TabPage> list = new List<TabPage>();
            int rowCount = dataCollectionModel.RowCount;
            if (rowCount > 0)
            {
                dataCollectionModel.GetRowId(0);
            }
            for (int i = 0; i < rowCount; i++)
            {
                // The row id, not the loop index, is what each tab and its controls are bound to.
                int rowId = (int)dataCollectionModel.GetRowId(i);
                RowTabPage tabPage = new RowTabPage(rowId);

                for (int j = 0; j < dataCollectionModel.ItemCount; j++)
                {
                    DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(j);
                    DataComponentControl control = new DataComponentControl(modelCache, item, rowId, false, false, languageDictionary); 
                    tabPage.AddControl(control);
                }
                list.Add(tabPage);
            }
            return list;
        }

        /// <summary>
        /// Builds one tab per connected device found in the identification data. With no rows,
        /// there are no devices and the list is empty.
        /// </summary>
        private List<TabPage> CreateIdentificationPages(IDataCollectionModel identificationCollectionModel)
        {
            List<TabPage> list = new List<TabPage>();
            DeviceIdentifier psuDeviceId = DeviceIdentifier.PSU;
            int psuGroupNbr = psuDeviceId.Address;
            List<DeviceIdentifier> connectedDevices = new List<DeviceIdentifier>();

            if (identificationCollectionModel.RowCount > 0)
            {
                byte protocol = (byte)((BoilerTypeBase)modelCache.BoilerIdentifier.BoilerType).ProtocolNumber;
                // The device list is rebuilt from the identification data model with the current
                // boiler's protocol number. This needs both casts to succeed, the collection model
                // to be a concrete DataCollectionModel, and the boiler type to be a
                // BoilerTypeBase.
                connectedDevices = boilerIdentifierBuilder.CreateBoilerIdentifier(((DataCollectionModel)identificationCollectionModel).DataModel, protocol).ConnectedDevices;
            }

            for (int i = 0; i < connectedDevices.Count; i++)
            {
                DeviceIdentifier deviceId = connectedDevices[i];
                
                // Internationalize tabpage header text
                string tabPageHeader = deviceId.CreateName(languageDictionary.GetText(deviceId));

                RowTabPage tabPage = new RowTabPage(tabPageHeader, tabPageHeader);

                List<DataCollectionItem> items = identificationCollectionModel.GetDataCollectionItems(deviceId.GetGroupNbr());

                // A device whose address holds no data gets a single centered label filling the
                // tab instead of item controls.
                if (((DataCollectionModel)identificationCollectionModel).DataModel.GetData((long)deviceId.Address) == null)
                {
                    Label label = new Label();
                    label.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_NO_IDENTIFICATION);
                    label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    label.Dock = DockStyle.Fill;
                    tabPage.Controls.Clear();
                    tabPage.Controls.Add(label);
                }
                else
                {
                    foreach (DataCollectionItem item in items)
                    {
                        // Identification controls use the device address as their row id, so each
                        // tab shows the values for its own device.
                        DataComponentControl control = new DataComponentControl(modelCache, item, deviceId.Address, false, false, languageDictionary);
                        tabPage.AddControl(control);
                    }
                }
                list.Add(tabPage);
            }
            return list;
        }

        private TabPage CreateMessageTabPage(MessageModel messageModel)
        {
            // The memo tab is titled with the localized memo text and shows the given message
            // model.
            MessageTabPage tabPage = new MessageTabPage(languageDictionary.GetText(DICTIONARY_TAG.TEXT_MEMO));
            tabPage.SetMessageModel(messageModel);
            return tabPage;
        }

        /// <summary>
        /// Finds the dictionary entry for the disposed window and removes it. For model views other
        /// than identification, the data models for that model are also dropped from the cache. The
        /// loop stops at the first match, which also keeps Remove from breaking the enumeration.
        /// Afterwards focus returns to the top-level form, but only if that form is still alive.
        /// </summary>
        private void DataViewDisposed(object sender, EventArgs eventArgs)
        {
            foreach (var v in views)
            {
                // The entry being disposed is the sender (Mono no longer sets its Disposing flag
                // when Disposed is raised).
                if (v.Value.Disposing || ReferenceEquals(v.Value, sender))
                {
                    ModelViewIdentifier mviewId = v.Key as ModelViewIdentifier;
                    if( mviewId  != null && !ModelIdentifier.IDENTIFICATION.Equals(mviewId.ModelIdentifier))
                        modelCache.RemoveDataModels(mviewId.ModelIdentifier);
                    views.Remove(v.Key);
                    break;
                }
            }
            if (GuiControl.TopLevelForm != null && !GuiControl.TopLevelForm.Disposing && !GuiControl.TopLevelForm.IsDisposed)
                GuiControl.TopLevelForm.Select();
        }
        #region IModelListener Members

        /// <summary>
        /// On an APPLICATION change, such as a new user level or current device, every cached model
        /// view except SAMPLE is rebuilt through GetDataView using the application's current
        /// device.
        /// </summary>
        public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
        {
            if (modelIdentifier == ModelIdentifier.APPLICATION)
            {
                ApplicationModel applicationModel = (modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel);

                foreach (ViewIdentifier viewIdentifier in views.Keys)
                {
                    try
                    {
                        // Identifiers whose data type has no model identifier throw here. The
                        // empty catch skips them, together with any failure while rebuilding that
                        // window.
                        ModelIdentifier modelIdentif = ModelIdentifier.GetModelIdentifier(viewIdentifier.DataType);
                        if (modelIdentif != ModelIdentifier.SAMPLE && viewIdentifier is ModelViewIdentifier)
                            GetDataView(modelIdentif, applicationModel.CurrentDevice);
                    }
                    catch {} // Ignore invalid view identifiers
                }
            }
        }

        #endregion

    }
}
