namespace Galdetor.Configuration
{
	/// <summary>
	/// The lowest and highest value of a configuration item, and the texts shown instead of a
	/// value beyond them.
	/// </summary>
	public class DataLimits
	{
		#region Fields
		private double minimum;
		private double maximum;
		private string minimumText;
		private string maximumText;
		#endregion

		public DataLimits(double minimum, double maximum)
		{
			this.minimum = minimum;
			this.maximum = maximum;
		}

		#region Properties
		public double Minimum
		{
			get
			{
				return this.minimum;
			}
		}

		public double Maximum
		{
			get
			{
				return this.maximum;
			}
		}

		/// <summary>
		/// Shown for a value below the minimum; null shows the value itself.
		/// </summary>
		public string MinimumText
		{
			get
			{
				return this.minimumText;
			}
			set
			{
				this.minimumText = value;
			}
		}

		/// <summary>
		/// Shown for a value above the maximum; null shows the value itself.
		/// </summary>
		public string MaximumText
		{
			get
			{
				return this.maximumText;
			}
			set
			{
				this.maximumText = value;
			}
		}
		#endregion

		/// <summary>
		/// The span from minimum to maximum, cut to a whole number: 0 to 100 gives 100.
		/// </summary>
		public int GetRange()
		{
			return (int)(maximum - minimum);
		}
	}
}
