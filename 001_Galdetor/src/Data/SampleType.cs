namespace Galdetor.Data {
	/// <summary>
	/// The kind of a sample; the value is the group number of the sample items in the boiler
	/// configuration (group 0 is the status group).
	/// </summary>
	public enum SampleType {
		TEMPERATURE = 1,
		PERCENTAGE = 2,
		BOOLEAN = 3
	}
}
