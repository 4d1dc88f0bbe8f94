using System.Collections.Generic;

namespace Galdetor.Service {
	/// <summary>
	/// Tells the listeners of a property when it is notified, and remembers the last argument of
	/// each property for listeners that come later. The timer properties are handed to the
	/// TimerService. Used from the worker thread and the UI thread, so it locks.
	/// </summary>
	public class PropertyService {
		private readonly object serviceLock = new object();
		private readonly TimerService timerService;
		private readonly Dictionary<Property, List<IPropertyListener>> listeners = new Dictionary<Property, List<IPropertyListener>>();
		private readonly Dictionary<Property, object> lastArguments = new Dictionary<Property, object>();

		public PropertyService(TimerService timerService) {
			this.timerService = timerService;
		}

		public void RegisterPropertyListener(IPropertyListener propertyListener, Property property) {
			if(IsTimerProperty(property)) {
				timerService.RegisterTimeProperty(propertyListener, property);
				return;
			}
			lock(serviceLock) {
				List<IPropertyListener> propertyListeners;
				if(!listeners.TryGetValue(property, out propertyListeners)) {
					propertyListeners = new List<IPropertyListener>();
					listeners.Add(property, propertyListeners);
				}
				if(!propertyListeners.Contains(propertyListener)) {
					propertyListeners.Add(propertyListener);
				}
			}
		}

		public void UnregisterPropertyListener(IPropertyListener propertyListener, Property property) {
			if(IsTimerProperty(property)) {
				timerService.UnregisterTimeProperty(propertyListener, property);
				return;
			}
			lock(serviceLock) {
				List<IPropertyListener> propertyListeners;
				if(listeners.TryGetValue(property, out propertyListeners)) {
					propertyListeners.Remove(propertyListener);
				}
			}
		}

		/// <summary>
		/// Tells every listener of the property, on the calling thread.
		/// </summary>
		public void NotifyPropertyListeners(Property property, object propertyArguments) {
			List<IPropertyListener> propertyListeners;
			lock(serviceLock) {
				lastArguments[property] = propertyArguments;
				if(!listeners.TryGetValue(property, out propertyListeners)) {
					return;
				}
				propertyListeners = new List<IPropertyListener>(propertyListeners);
			}
			foreach(IPropertyListener propertyListener in propertyListeners) {
				propertyListener.OnPropertyEvent(property, propertyArguments);
			}
		}

		/// <summary>
		/// Tells one listener the last argument the property was notified with, if any.
		/// </summary>
		public void NotifyPropertyListener(IPropertyListener propertyListener, Property property) {
			object propertyArguments;
			lock(serviceLock) {
				if(!lastArguments.TryGetValue(property, out propertyArguments)) {
					return;
				}
			}
			propertyListener.OnPropertyEvent(property, propertyArguments);
		}

		private static bool IsTimerProperty(Property property) {
			return property == Property.STARTUP_TIMER_EVENT || property == Property.REPEAT_TIMER_EVENT || property == Property.REQUEST_TIMER_EVENT;
		}
	}
}
