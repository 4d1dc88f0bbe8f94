using System;
using System.Collections.Generic;
using System.Text;

namespace Galdetor.Model
{
	/// <summary>
	/// An event on a certain point in time which can be rendered on a timeline
	/// </summary>
	public class AnalysisEvent : IComparable<AnalysisEvent>
	{
		public const string STATE_RISE = "rise";
		public const string STATE_FALL = "fall";
		public const string STATE_ERROR = "error";

		/// <summary>
		/// The type of analysis event.
		/// STATE_* are predefined, otherwise it is possible to use
		/// any free identifier.
		/// </summary>
		private string state;

		/// <summary>
		/// The name of this event
		/// </summary>
		private string name;

		/// <summary>
		/// The datetime at which this event takes places
		/// </summary>
		private DateTime dateTime;

		/// <summary>
		/// The name of this event
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// The type of analysis event.
		/// STATE_* are predefined, otherwise it is possible to use
		/// any free identifier.
		/// </summary>
		public string State
		{
			get { return this.state; }
		}

		/// <summary>
		/// The datetime at which this event takes places
		/// </summary>
		public DateTime DateTime
		{
			get { return this.dateTime; }
		}

		public AnalysisEvent(DateTime dateTime, string state, string name)
		{
			// Lower cased state because system is a bit case insensitive
			this.state = state.ToLower();
			this.dateTime = dateTime;
			this.name = name;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			// An empty or null name leaves out the Name line, so the text starts with Type.
			if (Name != null && String.Empty != Name)
			{
				builder.AppendLine(String.Format("Name: {0}", Name));
			}
			builder.AppendLine(String.Format("Type: {0}", State));
			// Only the time of day is shown, so events on different days can print the same time.
			builder.Append(String.Format("Time: {0}", DateTime.ToString("HH:mm:ss.fff")));
			return builder.ToString();
		}

		#region IComparable<AnalysisEvent> Members

		public int CompareTo(AnalysisEvent other)
		{
			// Ordering uses only the timestamp, so events at the same instant compare as equal and
			// their relative order after sorting is not fixed.
			return dateTime.CompareTo(other.dateTime);
		}

		#endregion
	}

	/// <summary>
	/// Contains a list of analysis result events
	/// </summary>
	public class EventsModel : Model
	{
		#region Members

		private string filePath;

		private List<AnalysisEvent> analysisEvents = new List<AnalysisEvent>();

		#endregion

		#region Constructors

		public EventsModel( string filePath )
			: base( Data.ModelIdentifier.EVENTS )
		{
			this.filePath = filePath;
		}

		#endregion

		#region Methods
		public void AddEvent( AnalysisEvent analysisEvent )
		{
			analysisEvents.Add( analysisEvent );
			// Re-sorting after each add keeps Events in time order for the timeline, but costs a
			// full sort per event.
			analysisEvents.Sort();
		}

		public string FilePath
		{
			get { return filePath; }
		}

		public List<AnalysisEvent> Events
		{
			get { return analysisEvents; }
		}
		#endregion

	}
}
