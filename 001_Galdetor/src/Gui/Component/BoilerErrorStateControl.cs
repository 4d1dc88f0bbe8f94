/*
 * Shows the current device's error status, split into three labels inside a supplied panel, and
 * refreshes it on connection, boiler-state and discovery events. The constructor stores the cache
 * and registers the listener. Each event then stores the latest Connection or state model and
 * calls UpdateLabels. The labels are filled only when a boiler identifier exists, the known
 * connection is not in a disconnected state, and a configured state model is present; otherwise
 * they are cleared.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Communication;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui.Component
{
    public class BoilerErrorStateControl : Control, IPropertyListener
    {
        /// <summary>
        /// The constructor replaces this with the supplied panel, and the labels are added to that
        /// panel.
        /// </summary>
        private readonly Panel errorPanel = new Panel();
        private readonly Label errorLabel1 = new Label();
        private readonly Label errorLabel2 = new Label();
        private readonly Label errorLabel3 = new Label(); 

        private BoilerStateModel boilerStateModel;
        private IModelCache modelCache;
        private Connection storedConnection;

        public BoilerErrorStateControl(Control parent, Panel errorPanel, IModelCache modelCache, PropertyService propertyService) : base(parent, "BoilerErrorStatusControl")
        {
            this.errorPanel = errorPanel;
            this.modelCache = modelCache;
            propertyService.RegisterPropertyListener(this, Property.CONNECTION_STATE);
            propertyService.RegisterPropertyListener(this, Property.BOILER_STATE);
            propertyService.RegisterPropertyListener(this, Property.DISCOVER_BOILER);
            InitializeComponent();
        }

        /// <summary>
        /// The supplied panel must already have a parent, because two label heights are read from
        /// errorPanel.Parent.Height. The labels dock left, fill and right to form one row.
        /// </summary>
        private void InitializeComponent()
        {
            errorPanel.SuspendLayout();
            errorPanel.Controls.Add(errorLabel2);
            errorPanel.Controls.Add(errorLabel1);
            errorPanel.Controls.Add(errorLabel3); 

            // errorLabel1                
            errorLabel1.Name = "errorStateLabel1";
            errorLabel1.Padding = new Padding(1);
            errorLabel1.Size = new System.Drawing.Size(180, errorPanel.Height);
            errorLabel1.Dock = DockStyle.Left;
            errorLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            errorLabel1.BorderStyle = BorderStyle.Fixed3D;
            errorLabel1.AutoSize = false;

            // errorLabel2
            errorLabel2.Name = "errorStateLabel2";
            errorLabel2.Padding = new Padding(1);
            errorLabel2.Size = new System.Drawing.Size(540, errorPanel.Parent.Height);
            errorLabel2.Dock = DockStyle.Fill;
            errorLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            errorLabel2.BorderStyle = BorderStyle.Fixed3D;
            errorLabel2.AutoSize = false;

            // errorLabel3            
            errorLabel3.Name = "errorStateLabel3";
            errorLabel3.Padding = new Padding(1);
            errorLabel3.Size = new System.Drawing.Size(100, errorPanel.Parent.Height);
            errorLabel3.Dock = DockStyle.Right;
            errorLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            errorLabel3.BorderStyle = BorderStyle.Fixed3D; 
            errorLabel3.AutoSize = false;

            errorPanel.ResumeLayout();
        }

        private void Clear()
        {   
            errorLabel1.Text = string.Empty;
            errorLabel2.Text = string.Empty;
            errorLabel3.Text = string.Empty; 
        }

        /// <summary>
        /// Splits the error text on ':'. Example: "E1:Low:B2:Sensor:Reset" gives "E1 : Low", "B2 :
        /// Sensor" and "Reset". With only three parts, just the first label is set. Labels with too
        /// few parts are not written, so they keep their old text unless cleared first.
        /// </summary>
        private void ReadBoilerStateModel()
        {
            const string splitter = " : ";
            var applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
            var deviceStateModel = boilerStateModel.GetDeviceStateModel(applicationModel.CurrentDevice);
            var errorState = deviceStateModel.ErrorStatus;
            if (!string.IsNullOrEmpty(errorState))
            {
                var errorStates = errorState.Split(':');
                if (errorStates.Length >= 2)
                {
                    errorLabel1.Text = errorStates[0] + splitter + errorStates[1];
                }
                if (errorStates.Length >= 4)
                {
                    errorLabel2.Text = errorStates[2] + splitter + errorStates[3];
                }
                if (errorStates.Length >= 5)
                {
                    errorLabel3.Text = errorStates[4]; 
                }
            }
        }

        private void UpdateLabels()
        {
            var applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
            var boilerIdentifier = modelCache.BoilerIdentifier;
            if (boilerIdentifier == null)
            {
                Clear();
                return;
            }
            // A null connection means no event has arrived yet, and it does not block the display.
            if (storedConnection != null && ConnectionState.CONNECTED != storedConnection.State)
            {
                Clear();
                return;
            }
            if (boilerStateModel != null && boilerIdentifier.HasConfiguration) 
            {
                if (null == applicationModel.CurrentDevice)
                {
                    applicationModel.CurrentDevice = boilerIdentifier.GetDefaultDevice(ModelIdentifier.SAMPLE);
                }
                // Cleared first because ReadBoilerStateModel writes only the labels that have
                // enough parts.
                Clear();
                ReadBoilerStateModel();
                return;
            }

            Clear();
        }

        /// <summary>
        /// Only stores the model, clearing the labels when the model is null. Redrawing is left to
        /// the caller's UpdateLabels.
        /// </summary>
        private void ChangeBoilerStateModel(BoilerStateModel newBoilerStateModel)
        {
            if (newBoilerStateModel == null)
            {
                Clear();
            }
            boilerStateModel = newBoilerStateModel;
        }

        #region IPropertyListener Implementation

        /// <summary>
        /// Exceptions are swallowed, so a failed refresh leaves the labels unchanged.
        /// </summary>
        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            try
            {
                switch (property)
                {
                    case Property.CONNECTION_STATE:
                        storedConnection = propertyArguments as Connection;
                        UpdateLabels();
                        break;
                    case Property.BOILER_STATE:
                        ChangeBoilerStateModel((BoilerStateModel) propertyArguments);
                        UpdateLabels();
                        break;
                    case Property.DISCOVER_BOILER:
                    case Property.FORCE_DISCOVER_BOILER:
                        Clear();
                        ChangeBoilerStateModel((BoilerStateModel) modelCache.GetModel(ModelIdentifier.BOILER_STATE));
                        UpdateLabels();
                        break;
                }
            }
            catch {}
        }

        #endregion
    }
}
