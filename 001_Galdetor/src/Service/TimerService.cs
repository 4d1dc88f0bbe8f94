/*
 * Drives timed events on the UI thread with two Windows Forms timers: one sends a startup or
 * repeat event to a registered listener, the other sends REQUEST_TIMER_EVENT every 50 ms. Start
 * must run before a REPEAT registration, because that registration reads the application model's
 * sample time. A REQUEST listener must be registered before the request timer ticks. As a listener
 * on the APPLICATION model, it resets the repeat interval whenever that model changes.
 */
using System;
using System.Windows.Forms;
using Galdetor.Framework;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Service {
	public class TimerService : IModelListener {

		private IPropertyListener timePropertyListener;
		private IPropertyListener requestPropertyListener;
		private Timer timePropertyTimer = new Timer();
		private Timer requestPropertyTimer = new Timer();
		private IModelCache modelCache;
		private ApplicationModel applicationModel;
		private Property timeProperty;

		public TimerService() { }

		/// <summary>
		/// Only one time property is active at once: a startup or repeat registration replaces the
		/// previous listener and property. STARTUP uses a fixed 800 ms interval, REPEAT uses the
		/// sample time, and any other property except REQUEST is ignored.
		/// </summary>
		public void RegisterTimeProperty(IPropertyListener timePropertyListener, Property timeTypeProperty) {
			if(timeTypeProperty.Equals(Property.STARTUP_TIMER_EVENT)) {
				this.timeProperty = timeTypeProperty;
				this.timePropertyListener = timePropertyListener;
				this.timePropertyTimer.Enabled = true;
				this.timePropertyTimer.Interval = 800;
			} else if(timeTypeProperty.Equals(Property.REPEAT_TIMER_EVENT)) {
				this.timeProperty = timeTypeProperty;
				this.timePropertyListener = timePropertyListener;
				this.timePropertyTimer.Enabled = true;
				this.timePropertyTimer.Interval = applicationModel.SampleTimeMilliSeconds;
			} else if(timeTypeProperty.Equals(Property.REQUEST_TIMER_EVENT)) {
				// The request listener only receives ticks; its interval stays at the 50 ms set in
				// Start.
				this.requestPropertyListener = timePropertyListener;
			}
		}

		public void Start() {
			modelCache = ApplicationExpert.Instance.ModelCache;
			modelCache.RegisterModelListener(this, Galdetor.Data.ModelIdentifier.APPLICATION);
			applicationModel = (ApplicationModel)modelCache.GetModel(Galdetor.Data.ModelIdentifier.APPLICATION);
			timePropertyTimer.Tick += new System.EventHandler(OnTimerTick);
			timePropertyTimer.Enabled = true;
			timePropertyTimer.Start();

			requestPropertyTimer.Tick += new System.EventHandler(OnRequestTick);
			requestPropertyTimer.Interval = 50;
			requestPropertyTimer.Enabled = true;
			requestPropertyTimer.Start();
		}

		public void Stop() {
			timePropertyTimer.Stop();
			requestPropertyTimer.Stop();
		}

		/// <summary>
		/// The listener argument is not checked, only the property has to match, and it requires an
		/// earlier startup or repeat registration because timeProperty is read here.
		/// </summary>
		public void UnregisterTimeProperty(IPropertyListener propertyListener, Property timeTypeProperty) {
			if(this.timeProperty.Equals(timeTypeProperty)) {
				timePropertyTimer.Stop();
				timePropertyListener = null;
			}
		}

		public void OnModelChangeEvent(Galdetor.Data.ModelIdentifier modelIdentifier) {
			// Only a running timer is reset, and stopping then enabling it restarts the countdown
			// at the new interval. This also applies while the startup timer runs, which replaces
			// its 800 ms.
			if(timePropertyTimer.Enabled) {
				this.timePropertyTimer.Stop();
				ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(Galdetor.Data.ModelIdentifier.APPLICATION);
				timePropertyTimer.Interval = applicationModel.SampleTimeMilliSeconds;
				timePropertyTimer.Enabled = true;
			}
		}
		
		private void OnTimerTick(object myObject, EventArgs myEventArgs) {
			if(timePropertyListener != null) {
				// Startup listeners receive the application's startup helper; repeat listeners get
				// the property itself as the value.
				if(timeProperty.Equals(Property.STARTUP_TIMER_EVENT)) {
					object startupHelper = ApplicationExpert.Instance.StartupHelper;
					timePropertyListener.OnPropertyEvent(timeProperty, startupHelper);
				} else {
					timePropertyListener.OnPropertyEvent(timeProperty, timeProperty);
				}
			}
		}

		private void OnRequestTick(object myObject, EventArgs myEventArgs) {
			requestPropertyListener.OnPropertyEvent(Property.REQUEST_TIMER_EVENT, null);
		}
	}
}
