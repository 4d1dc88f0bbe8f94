/*
 * Keeps a status window and the main form's loading icon in step with the model cache and the
 * connection state. Property changes on the cache (ShowStatusScreen, AbortStatusScreen,
 * Discovering) lead to show, close or abort calls. Connection-state notifications from the
 * property service store the latest Connection and clear the discovering flag. On each show the
 * application model is read again: the icon needs discovery or a connected connection, and the
 * window also needs an EXPERT-or-higher user and a gateway port. A disposed window is rebuilt on
 * the next show.
 */
namespace Galdetor.Gui
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using Galdetor.Communication;
	using Galdetor.Data;
	using Galdetor.Language;
	using Galdetor.Model;
	using Galdetor.Service;

	public class StatusViewController : IPropertyListener
	{
		#region Private Fields

		private ApplicationModel applicationModel;
		private StatusView statusView;
		private LanguageDictionary languageDictionary;
		private IModelCache modelCache;
		private bool isAborted;
		private Connection storedConnection;
		/// <summary>
		/// Mirrors the cache's Discovering value, but any CONNECTION_STATE event also clears it, so
		/// a later connection report ends the discovery state here.
		/// </summary>
		private bool discovering;

		#endregion Private Fields

		#region Public Properties

		public bool IsAborted
		{
			get { return this.isAborted; }
			set { this.isAborted = value; }
		}

		#endregion Public Properties

		#region Public Constructor

		public StatusViewController(LanguageDictionary languageDictionary, IModelCache modelCache, PropertyService propertyService)
		{
			this.modelCache = modelCache;
			this.applicationModel = (ApplicationModel)this.modelCache.GetModel(ModelIdentifier.APPLICATION);
			this.languageDictionary = languageDictionary;
			// Built at once so ShowStatusView can count on a non-null view; the controller passes
			// itself so the view can call back into it.
			this.statusView = new StatusView(this.languageDictionary, this.modelCache, this);

			this.modelCache.PropertyChanged += this.modelCache_PropertyChanged;
			propertyService.RegisterPropertyListener(this, Property.CONNECTION_STATE);
		}

		#endregion Public Constructor

		#region Private Methods

		private void modelCache_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Names are matched as exact literal strings; any other property change is ignored.
			if (e.PropertyName.Equals("ShowStatusScreen"))
			{
				if (this.modelCache.ShowStatusScreen)
				{
					this.ShowStatusView();
				}
				else
				{
					this.CloseStatusView();
				}
			}
			else if (e.PropertyName.Equals("AbortStatusScreen"))
			{
				this.AbortStatusView();
			}
			else if (e.PropertyName.Equals("Discovering"))
			{
				if (this.modelCache.Discovering)
				{
					this.discovering = true;
				}
				else
				{
					this.discovering = false;
				}
			}
		}

		#endregion Private Methods

		#region Public Methods

		/// <summary>
		/// Form.Close on a window opened with Show disposes it, so the next ShowStatusView builds a
		/// new view, unlike CloseStatusView, which calls the view's own CloseView.
		/// </summary>
		public void AbortStatusView()
		{
			// Remove Over Water Icon
			((GaldetorMainView)GuiControl.TopLevelForm).LoadingIcon.Enabled = false;
			((GaldetorMainView)GuiControl.TopLevelForm).LoadingIcon.Visible = false;

			if (this.statusView != null && !this.statusView.IsDisposed)
			{
				this.statusView.Close();
			}
		}

		public void CloseStatusView()
		{
			// Remove Over Water Icon
			((GaldetorMainView)GuiControl.TopLevelForm).LoadingIcon.Enabled = false;
			((GaldetorMainView)GuiControl.TopLevelForm).LoadingIcon.Visible = false;

			if (this.statusView != null && !this.statusView.IsDisposed)
			{
				this.statusView.CloseView();
			}
		}

		public void ShowStatusView()
		{
			// The icon and the window are decided apart, so a non-expert user who is discovering
			// gets the icon but no window.
			if (this.DetermineShowLoadingIcon())
			{
				// Add Over Water Icon
				((GaldetorMainView)GuiControl.TopLevelForm).LoadingIcon.Enabled = true;
				((GaldetorMainView)GuiControl.TopLevelForm).LoadingIcon.Visible = true;
			}
			this.isAborted = false;
			if (this.statusView != null && this.DetermineShowStatusView())
			{
				if (this.statusView.IsDisposed)
				{
					this.statusView = new StatusView(this.languageDictionary, this.modelCache, this);
				}

				// Show runs only while the window is hidden, but BringToFront runs either way, so
				// a repeated show request raises a window that is already open.
				if (!this.statusView.Visible)
				{
					this.statusView.Show(GuiControl.TopLevelForm);
				}

				this.statusView.BringToFront();
			}
		}

		private bool DetermineShowLoadingIcon()
		{
			// Read again on each call, so the user level and port come from the model the cache
			// holds now.
			this.applicationModel = (ApplicationModel)this.modelCache.GetModel(ModelIdentifier.APPLICATION);
			if (this.applicationModel != null)
			{
				if (this.discovering)
				{
					return true;
				}
				else if (this.storedConnection != null)
				{
					if (this.storedConnection.State == ConnectionState.CONNECTED)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		private bool DetermineShowStatusView()
		{
			this.applicationModel = (ApplicationModel)this.modelCache.GetModel(ModelIdentifier.APPLICATION);
			// The window is only for users at EXPERT or above, and only while
			// discovering or connected on a gateway port.
			if (this.applicationModel != null && this.applicationModel.UserLevel >= UserLevel.EXPERT)
			{
				if (this.applicationModel != null)
				{
					// Example: an expert user on a gateway port with a stored CONNECTED connection
					// gets true even when not discovering; the same user on a non-gateway port
					// gets false.
					if (this.discovering && CommunicationUtils.IsPortGateway(this.applicationModel.PortName))
					{
						return true;
					}
					else if (this.storedConnection != null)
					{
						if (CommunicationUtils.IsPortGateway(this.applicationModel.PortName) && this.storedConnection.State == ConnectionState.CONNECTED)
						{
							return true;
						}
						else
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		#endregion Public Methods

		#region IPropertyListener Members

		/// <summary>
		/// Called when a registered property is changed
		/// </summary>
		/// <param name="property">The changed property</param>
		/// <param name="propertyArguments">Arguments associated with the property change</param>
		public void OnPropertyEvent(Property property, object propertyArguments)
		{
			// Any exception raised while handling the event is caught and ignored.
			try
			{
				if (property == Property.CONNECTION_STATE)
				{
					// The as cast gives null for an argument that is not a Connection; with
					// discovering also cleared, both show checks then return false.
					this.storedConnection = propertyArguments as Connection;
					this.discovering = false;
				}
			}
			catch
			{
			}
		}

		#endregion IPropertyListener Members
	}
}
