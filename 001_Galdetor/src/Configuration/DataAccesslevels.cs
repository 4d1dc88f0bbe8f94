namespace Galdetor.Configuration
{
	/// <summary>
	/// The access levels of a configuration item: the user level needed to change its value.
	/// </summary>
	public class DataAccesslevels
	{
		#region Fields
		private uint writelevel;
		#endregion

		public DataAccesslevels(uint writelevel)
		{
			this.writelevel = writelevel;
		}

		/// <summary>
		/// Compared with the value of the user's UserLevel: a user below it may only read.
		/// </summary>
		public uint Writelevel
		{
			get
			{
				return this.writelevel;
			}
			set
			{
				this.writelevel = value;
			}
		}
	}
}
